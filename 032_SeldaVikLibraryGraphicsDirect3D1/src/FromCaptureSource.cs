using System;
using SeldaVik;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Multimedia;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	/// Turns capture frames, which arrive on the reader's callback thread, into a texture that is
	/// handed out from Do on the caller's thread.
	/// </summary>
	[ServiceImporter]
	public class FromCaptureSource : IDisposable
	{
		private bool enabled;

		private Direct3D11GraphicsDevice graphicsDevice;

		private Texture2dReadView receivedView;

		//----------------------------------------------------------
		// output
		private Texture2dReadView outputView;

		//----------------------------------------------------------
		// object to save the current source
		private ICaptureFrameSource currentCaptureFrameSource;

		//----------------------------------------------------
		// object needed to read the frames
		private ICaptureFrameReader currentReader;

		//----------------------------------------------------
		// a sync root object needed for locking the read callback
		private object syncRoot = new object();

		//------------------------------------------------------
		// CONSTRUCTOR
		public FromCaptureSource(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
		}

		[Metadata("flt.library.graphics.direct3d11.textures.fromcapturesource", "FromCaptureSource", "Direct3D11", SubCategory = "", Author = "daldetro", Help = "")]
		[Operator(false)]
		[Content("Output", ContentAttributeType.Texture)]
		public Texture2dReadView Do(
			ICaptureFrameSource captureFrameSource,
			bool enabled)
		{
			// if capture frame source is different
			if (captureFrameSource != this.currentCaptureFrameSource)
			{
				// Unsubscribing before replacing the reader stops frames from the old source from
				// being stored.
				if (this.currentReader != null)
				{
					this.currentReader.FrameReceived -= OnFrameReceived;
					this.currentReader.Dispose();
					this.currentReader = null;
					this.currentCaptureFrameSource = null;
				}

				this.currentCaptureFrameSource = captureFrameSource;
				if (this.currentCaptureFrameSource != null)
				{
					this.currentReader = this.currentCaptureFrameSource.CreateReader();
					this.currentReader.FrameReceived += OnFrameReceived;
				}
			}

			// lock read-outs
			lock (syncRoot)
			{
				// store the read view that was last received
				if (receivedView != null)
				{
					// Dispose the existing view
					if(this.outputView != null)
						this.outputView.Dispose();

					// Save the new view for read-outs
					this.outputView = receivedView;

					// Set the received view to null
					this.receivedView = null;
				}
			}

			// store if the feature has been enabled or not
			this.enabled = enabled;

			// Returns the last view that was taken, which can be from an earlier call when no new
			// frame has arrived, and null before the first frame.
			return outputView;
		}

		//-------------------------------------------------------
		private void OnFrameReceived(object sender, CaptureFrameEventArgs e)
		{
			// enabled is set by Do and read here on another thread without the lock, so a frame
			// may still be uploaded just after the feature is switched off.
			if (this.enabled)
			{
				var image = e.Image;
				// The upload happens outside the lock so that Do is not kept waiting while the
				// texture is created.
				var view = ImageToTextureUploader.Create(graphicsDevice, image);

				lock (syncRoot)
				{
					// store the read view that was last received
					if (this.receivedView != null)
						receivedView.Dispose();

					// Only the newest frame is kept; any earlier view that was not collected has
					// been disposed just above.
					this.receivedView = view;
				}
			}
		}

		public void Dispose()
		{
			lock (syncRoot)
			{
				// cleanup the reader
				if (this.currentReader != null)
				{
					this.currentReader.FrameReceived -= OnFrameReceived;
					this.currentReader.Dispose();

					this.currentReader = null;
				}

				// cleanup the received view
				if (this.receivedView != null)
				{
					receivedView.Dispose();
				}

				// also dispose the output view
				if (this.outputView != null)
				{
					this.outputView.Dispose();
				}
			}
		}
	}
}
