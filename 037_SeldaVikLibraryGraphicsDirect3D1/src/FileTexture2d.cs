/*
 * Loads a 2D texture from a resource file, with optional mip generation, and returns it on each
 * Get. The load runs inline or as a background task. A change of path, a change of the mips flag,
 * or a reload press releases the current texture, cancels any pending load and starts a fresh one.
 * Load publishes its texture into current only while holding syncRoot and only if its token is
 * still live. A result that arrives after a newer request or after Dispose is therefore disposed
 * instead of kept.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using Zio;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporterAttribute()]
	public class FileTexture2d : IDisposable
	{
		readonly FileSystemProvider fileSystemProvider;
		Direct3D11GraphicsDevice graphicsDevice;
		Texture2dReadView current;
		string oldPath;
		/// <summary>
		/// Part of the reload key together with oldPath. For example, switching generateMips from
		/// true to false for the same file rebuilds the texture.
		/// </summary>
		bool oldMips;
		Task currentTask;
		CancellationTokenSource currentTaskCancellationToken;
		readonly object syncRoot = new object();

		public FileTexture2d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.textures.fromfile", "FileTexture2D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		[ContentAttribute("Output", ContentAttributeType.Texture)]
		[OrderAttribute(-1)]
		public Texture2dReadView Get(out bool isLoading, out bool valid, [StringTypeAttribute(StringType.File)] string path = "", bool generateMips = true, bool loadAsync = false, [BoolBehaviourAttribute(BoolBehaviour.Bang)] bool reload = false)
		{
			// Any one of the three triggers is enough. Otherwise the existing texture or the
			// pending load is left alone.
			if (path != oldPath || oldMips != generateMips || reload)
			{
				lock (syncRoot)
				{
				// The old texture is released at once, so until the new load completes Get returns
				// no texture and valid is false.
				Utilities.SafeDispose(ref current);
				
				if (currentTaskCancellationToken != null)
				{
					currentTaskCancellationToken.Cancel();
					currentTaskCancellationToken.Dispose();
					currentTaskCancellationToken = null;
					currentTask = null;
				}
				}
				
				oldPath = path;
				oldMips = generateMips;
				
				if (loadAsync)
				{
					currentTaskCancellationToken = new CancellationTokenSource();
					// path, generateMips and the token are captured by value.
					var token = currentTaskCancellationToken.Token;
					// Task.Run returns immediately, so current is usually still unset on this
					// call. It becomes visible on a later Get once Load stores it.
					currentTask = Task.Run(() => Load(path, generateMips, token));
				}
				else
				{
					// A synchronous load finishes before valid is computed, so the same call
					// already reports the new texture.
					Load(path, generateMips, CancellationToken.None);
				}
			}
			
			valid = current != null;
			isLoading = currentTask != null && !currentTask.IsCompleted;
			return current;
		}
		
		unsafe void Load(string path, bool generateMips, CancellationToken cancellationToken)
		{
			var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Resource);
			var upath = fileSystem.ConvertPathFromInternal(path);
			if (fileSystem.FileExists(upath))
			{
				try
				{
					byte[] bytes = fileSystem.ReadAllBytes(upath);
				
					// exit gracefully
					if (cancellationToken.IsCancellationRequested) return;
				
					// Pins the byte array for the factory call. An empty file throws here and is
					// swallowed by the catch below.
					fixed(byte* p = &bytes[0])
					{
						var tex = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory((IntPtr)p, bytes.Length, generateMips);
						
						// Shares the lock with Get and Dispose so the cancellation check and the
						// store into current happen together.
						lock (syncRoot)
						{
						// Exit gracefully
						if (cancellationToken.IsCancellationRequested)
						{
							tex.Dispose();
							return;
						}
						
						current = tex;
						}
					}
				}
				catch {}
			}
		}

		public void Dispose()
		{
			lock (syncRoot)
			{
			if (currentTaskCancellationToken != null)
				currentTaskCancellationToken.Cancel();
			// Cancels first so a load still running disposes its result rather than publishing it
			// after current is released.
			Utilities.SafeDispose(ref current);
			}
		}
	}
}
