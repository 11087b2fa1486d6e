/*
 * Loads a 1D texture from a file in the resource file system and returns it on each Get, either
 * building it on the calling thread or on a background task. Get starts a new load only when the
 * path changes or reload is set. Before that it releases the old texture and cancels any pending
 * load under syncRoot. Load reads the bytes, builds the texture and publishes it into current
 * under the same lock. This lets a late background result be dropped rather than replace a newer
 * request or outlive Dispose.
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
	public class FileTexture1d : IDisposable
	{
		readonly FileSystemProvider fileSystemProvider;
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Written by Load, possibly from a worker thread, so it is replaced and disposed only
		/// while syncRoot is held.
		/// </summary>
		Texture1dReadView current;
		/// <summary>
		/// Starts null, so the first Get always loads, even with the default empty path.
		/// </summary>
		string oldPath;
		Task currentTask;
		CancellationTokenSource currentTaskCancellationToken;
		readonly object syncRoot = new object();

		public FileTexture1d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.texture1d.fromfile", "FileTexture1D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		[ContentAttribute("Output", ContentAttributeType.Texture)]
		[OrderAttribute(-1)]
		public Texture1dReadView Get(out bool isLoading, out bool valid, [StringTypeAttribute(StringType.File)] string path = "", bool loadAsync = false, [BoolBehaviourAttribute(BoolBehaviour.Bang)] bool reload = false)
		{
			// Same path and no reload means the cached texture, or the load still in flight, is
			// returned unchanged.
			if (path != oldPath || reload)
			{
				lock (syncRoot)
				{
				Utilities.SafeDispose(ref current);
				
				// Cancelling here makes a pending Load discard its texture at its locked check
				// instead of publishing it.
				if (currentTaskCancellationToken != null)
				{
					currentTaskCancellationToken.Cancel();
					currentTaskCancellationToken.Dispose();
					currentTaskCancellationToken = null;
					currentTask = null;
				}
				}
				
				// Recorded before loading, so a failed load is not retried until the path changes
				// or reload is pressed.
				oldPath = path;
				
				if (loadAsync)
				{
					// Each load gets its own token source, so cancelling one never affects a later
					// load.
					currentTaskCancellationToken = new CancellationTokenSource();
					var token = currentTaskCancellationToken.Token;
					// The lambda uses the token taken when the task is created.
					currentTask = Task.Run(() => Load(path, token));
				}
				else
				{
					Load(path, CancellationToken.None);
				}
			}
			
			valid = current != null;
			// False when loading synchronously, because currentTask is cleared or never set, and
			// false once the background task has finished.
			isLoading = currentTask != null && !currentTask.IsCompleted;
			return current;
		}
		
		unsafe void Load(string path, CancellationToken cancellationToken)
		{
			var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Resource);
			// A path that does not exist leaves current unset, so valid reports false.
			var upath = fileSystem.ConvertPathFromInternal(path);
			if (fileSystem.FileExists(upath))
			{
				try
				{
					byte[] bytes = fileSystem.ReadAllBytes(upath);
					
					// exit gracefully
					if (cancellationToken.IsCancellationRequested) return;
					
					// An empty file makes &bytes[0] throw. The empty catch swallows that, like any
					// read or decode error, and current stays null. The pin keeps the pointer
					// valid while the factory reads the bytes.
					fixed(byte* p = &bytes[0])
					{
						var tex = graphicsDevice.ResourceFactory.LoadTexture1dFromMemory((IntPtr)p, bytes.Length);
						
						// Get disposes and cancels under this same lock. Either this check sees
						// the cancellation and disposes tex, or tex is published first and Get's
						// SafeDispose later releases it.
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
			// A running load that sees this cancellation disposes its own texture instead of
			// storing it after the dispose.
			if (currentTaskCancellationToken != null)
				currentTaskCancellationToken.Cancel();
			Utilities.SafeDispose(ref current);
			}
		}
	}
}
