/*
 * Loads a 3D texture from a resource file and returns it on each Get, optionally loading on a
 * background task. A changed path or a reload press disposes the old texture and cancels any
 * running load under syncRoot before the new load starts. Load stores the finished texture in
 * current under that same lock, and only if its cancellation token has not been triggered.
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
	public class FileTexture3d : IDisposable
	{
		readonly FileSystemProvider fileSystemProvider;
		Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Shared between Get on the caller's thread and Load on a worker thread. syncRoot guards
		/// every write.
		/// </summary>
		Texture3dReadView current;
		string oldPath;
		Task currentTask;
		CancellationTokenSource currentTaskCancellationToken;
		readonly object syncRoot = new object();

		public FileTexture3d(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
		{
			this.graphicsDevice = graphicsDevice;
			this.fileSystemProvider = fileSystemProvider;
		}

		[MetadataAttribute("flt.library.graphics.direct3d11.texture3d.fromfile", "FileTexture3D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		[ContentAttribute("Output", ContentAttributeType.Texture)]
		[OrderAttribute(-1)]
		public Texture3dReadView Get(out bool isLoading, out bool valid, [StringTypeAttribute(StringType.File)] string path = "", bool loadAsync = false, [BoolBehaviourAttribute(BoolBehaviour.Bang)] bool reload = false)
		{
			// With an unchanged path and no reload, this call only reports state. No file access
			// happens.
			if (path != oldPath || reload)
			{
				lock (syncRoot)
				{
				Utilities.SafeDispose(ref current);
				
				// After this the token is disposed, but the running task still holds its token and
				// will see the cancellation.
				if (currentTaskCancellationToken != null)
				{
					currentTaskCancellationToken.Cancel();
					currentTaskCancellationToken.Dispose();
					currentTaskCancellationToken = null;
					currentTask = null;
				}
				}
				
				oldPath = path;
				
				if (loadAsync)
				{
					currentTaskCancellationToken = new CancellationTokenSource();
					var token = currentTaskCancellationToken.Token;
					// The lambda captures path and the token taken for this load, not the field,
					// so the field can be replaced by a later Get safely.
					currentTask = Task.Run(() => Load(path, token));
				}
				else
				{
					Load(path, CancellationToken.None);
				}
			}
			valid = current != null;
			// True only while a background task is still running. Inline loads never set
			// currentTask.
			isLoading = currentTask != null && !currentTask.IsCompleted;
			return current;
		}
		
		unsafe void Load(string path, CancellationToken cancellationToken)
		{
			var fileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Resource);
			var upath = fileSystem.ConvertPathFromInternal(path);
			if (fileSystem.FileExists(upath))
			{
				try
				{
					// The whole file is read into memory before anything else, so this is the
					// slowest step that cancellation can skip after.
					byte[] bytes = fileSystem.ReadAllBytes(upath);
					
					// exit gracefully
					if (cancellationToken.IsCancellationRequested) return;
					
					fixed(byte* p = &bytes[0])
					{
						// The factory reads from the pinned pointer. A zero-length file never
						// reaches this line because &bytes[0] throws first.
						var tex = graphicsDevice.ResourceFactory.LoadTexture3dFromMemory((IntPtr)p, bytes.Length);
						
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
			Utilities.SafeDispose(ref current);
			}
		}
	}
}
