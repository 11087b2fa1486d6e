/*
 * Loads every texture in a folder as a spread of 2D views, optionally with mips and on a
 * background task. Unlike the single-file loaders, it keeps the old spread visible until the new
 * one is ready. When Load swaps in new textures under syncRoot, it moves the replaced ones into
 * disposeTextures. The next Get or Dispose then disposes them on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporterAttribute()]
	public class FolderTexture2d : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		
		string oldPath;
		bool oldMips;
		Task currentTask;
		CancellationTokenSource currentTaskCancellationToken;
		
		/// <summary>
		/// Replaced as a whole by Load, never edited in place. Get hands out the reference, so
		/// callers see either the old spread or the new one.
		/// </summary>
		Spread<Texture2dReadView> currentTextures = new Spread<Texture2dReadView>();
		/// <summary>
		/// Textures replaced by a finished load. They wait here until the next Get so a spread that
		/// was already handed out stays usable until then.
		/// </summary>
		List<Texture2dReadView> disposeTextures = new List<Texture2dReadView>();
		object syncRoot = new object();
		
		public FolderTexture2d(Direct3D11GraphicsDevice graphicsDevice)
		{
			this.graphicsDevice = graphicsDevice;
		}
		
		[MetadataAttribute("flt.library.graphics.direct3d11.textures.fromfolder", "FolderTexture2D", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[OperatorAttribute(false)]
		[ContentAttribute("Output", ContentAttributeType.Texture)]
		[OrderAttribute(-1)]
		public Spread<Texture2dReadView> Get(out bool isLoading, [StringTypeAttribute(StringType.Folder)] string path = "", bool generateMips = true, bool loadAsync = false, [BoolBehaviourAttribute(BoolBehaviour.Bang)] bool reload = false)
		{
			// Dispose unused textures
			lock (syncRoot)
			{
				// Emptied at the start of every Get, whether or not a reload is triggered.
				for (int i = 0; i < disposeTextures.Count; i++)
				{
					disposeTextures[i].Dispose();
				}
				disposeTextures.Clear();
			}

			if (path != oldPath || oldMips != generateMips || reload)
			{
				// Only the pending load is cancelled. The current textures stay in place until a
				// new load replaces them.
				if (currentTaskCancellationToken != null)
				{
					currentTaskCancellationToken.Cancel();
					currentTaskCancellationToken.Dispose();
					currentTaskCancellationToken = null;
					currentTask = null;
				}
				
				oldPath = path;
				oldMips = generateMips;

				if (loadAsync)
				{
					currentTaskCancellationToken = new CancellationTokenSource();
					var token = currentTaskCancellationToken.Token;
					currentTask = Task.Run(() => Load(path, generateMips, token));
				}
				else
				{
					Load(path, generateMips, CancellationToken.None);
				}
			}

			isLoading = currentTask != null && !currentTask.IsCompleted;
			return currentTextures;
		}
		
		void Load(string path, bool generateMips, CancellationToken cancellationToken)
		{
			try
			{
				// Exit gracefully
				if (cancellationToken.IsCancellationRequested) return;
				
				var textures = graphicsDevice.ResourceFactory.LoadFromFolder(path, generateMips);
				
				// Exit gracefully
				if (cancellationToken.IsCancellationRequested)
				{
					// Disposes every texture of a load that was cancelled while it ran, since none
					// of them was published.
					Utilities.SafeDisposeAll(textures.Buffer);
					return;
				}

				lock (syncRoot)
				{
					// The old textures are queued, not disposed, so a spread returned by an
					// earlier Get is not freed from the worker thread.
					disposeTextures.AddRange(currentTextures);
					currentTextures = textures;
				}
			}
			catch {}
		}
		
		public void Dispose()
		{
			if (currentTaskCancellationToken != null)
			{
				currentTaskCancellationToken.Cancel();
				currentTaskCancellationToken.Dispose();
				currentTaskCancellationToken = null;
				currentTask = null;
			}

			lock (syncRoot)
			{
				for (int i = 0; i < disposeTextures.Count; i++)
				{
					disposeTextures[i].Dispose();
				}
				disposeTextures.Clear();
				// Both the queued and the current textures are released. The field is reset to an
				// empty spread so later reads of it do not see disposed views.
				Utilities.SafeDisposeAll(currentTextures.Buffer);
				currentTextures = new Spread<Texture2dReadView>();
			}
		}
	}
}
