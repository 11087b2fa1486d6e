/*
 * Keeps six pools of reusable GPU resources, each keyed by an equatable description struct and
 * filled by one of the private factory methods below, so a resource with the same size and format
 * can be handed out again instead of reallocated. The constructor binds each pool to its factory.
 * The Lock methods forward a description to the matching pool, which returns an unlocked entry
 * with an equal description or else builds a new entry that is already locked. Dispose releases
 * every pool together with the resources they hold.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	using SharpDX;
	using SharpDX.DXGI;

	using BaseGraphicsSystem = SeldaVik.Core.Graphics;

	/// <summary>
	/// A container class that houses local resource pools that can be reused between
	/// different frames. An object of the class can exist on a per frame basis,
	/// can be session dependant or created/destroyed from other render-frame contexts.
	/// </summary>
	public sealed class Direct3D11ResourceCache : System.IDisposable {

		/// <summary>
		/// The device is used by every factory method; Dispose does not touch it.
		/// </summary>
		Direct3D11GraphicsDevice graphicsDevice;

		private ResourcePool<RenderTargetWithReadView, RenderTargetDesc> renderTargetCache;
		private ResourcePool<DepthBufferWithReadView, DepthBufferDesc> depthBufferCache;
		private ResourcePool<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc> structuredBufferCache;
		private ResourcePool<ReadWriteRawBuffer, WriteableRawBufferDesc> rawBufferCache;
		private ResourcePool<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> volumeCache;
		private ResourcePool<MsaaRenderTargetWithReadView, MsaaRenderTargetDesc> msaaRenderTargetCache;

		private WriteableVolumeTexturetWithReadView CreateVolume(RenderVolumeDesc desc) {
			// RenderTarget or Both modes get a render target with render view and frame buffer;
			// any other mode gets a writeable volume with only read and unordered views, so the
			// wrapper's RenderView and FrameBuffer stay null.
			if (desc.WriteMode == VolumeWriteMode.RenderTarget || desc.WriteMode == VolumeWriteMode.Both) {
				// The temporary render target is disposed when the using block ends; the views
				// acquired from it are what the pooled wrapper keeps and later disposes.
				using (var renderTarget = graphicsDevice.ResourceFactory.CreateVolumeRenderTarget(
					desc.Size, desc.Format, true)) {
					return WriteableVolumeTexturetWithReadView.FromRenderTarget(renderTarget);
				}
			} else {
				using (var writeTexture = graphicsDevice.ResourceFactory.CreateWriteableVolume(
					desc.Size, desc.Format)) {
					return WriteableVolumeTexturetWithReadView.FromWriteableTexture(writeTexture);
				}
			}
		}

		private RenderTargetWithReadView CreateRenderTarget(RenderTargetDesc desc) {
			// MipChain picks a full mip chain or a single level, while MipChainSliceAccess also
			// asks the wrapper for per-mip read and render views.
			if (desc.MipChain) {
				using (var renderTarget = RenderTarget2d.WithFullMip(graphicsDevice,
				   desc.Size, desc.Format, desc.IsComputeVisible)) {
					return RenderTargetWithReadView.FromRenderTarget(renderTarget,
						desc.MipChainSliceAccess);
				}
			} else {
				using (var renderTarget = RenderTarget2d.SingleMip(graphicsDevice,
				 desc.Size, desc.Format, desc.IsComputeVisible)) {
					return RenderTargetWithReadView.FromRenderTarget(renderTarget,
						desc.MipChainSliceAccess);
				}
			}
		}

		private ReadWriteStructuredBuffer CreateStructuredBuffer(WriteableStructuredBufferDesc desc) {
			using (var structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(
				desc.ElementCount, desc.ElementSize)) {
				return new ReadWriteStructuredBuffer(structuredBuffer.AcquireReadView(), 
					structuredBuffer.AcquireWriteView(desc.WriteViewOption));
			}
		}

		private DepthBufferWithReadView CreateDepthBuffer(DepthBufferDesc desc) {
			// The texture is created in the typeless variant of the depth format so that
			// FromDepthStencil can take a read view in the shader view format of desc.Format
			// alongside the depth view.
			using (var depthBuffer = DepthStencil2d.CreateReadWrite((SharpDX.Direct3D11.Device)graphicsDevice,
				 graphicsDevice.ResourceFactory.ResourceTracker, desc.Size,
				 desc.Format.GetTypelessFormat())) {
				return DepthBufferWithReadView.FromDepthStencil(depthBuffer, desc.Format);
			}
		}

		private ReadWriteRawBuffer CreateRawBuffer(WriteableRawBufferDesc desc) {
			// Unlike the other factories, this buffer is not disposed here: ReadWriteRawBuffer
			// keeps it and disposes it together with its views.
			var buffer = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(desc.Size, 
				new RawBufferBinding(desc.ReadFlags, RawBufferWriteMode.UnorderedView), null);
			return new ReadWriteRawBuffer(buffer);
		}

		private MsaaRenderTargetWithReadView CreateMsaaRenderTarget(MsaaRenderTargetDesc desc) {
			// The sample count comes from desc.SampleCount; only the render and read views outlive
			// the using block.
			using (var renderTarget = RenderTarget2d.WithMsaa(graphicsDevice, 
				desc.Size, desc.SampleCount, desc.Format)) {
				var renderView = renderTarget.AcquireRenderView();
				var readView = renderTarget.AcquireReadView();
				return new MsaaRenderTargetWithReadView(renderView, readView);
			}
		}

		public Direct3D11ResourceCache(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// Each pool gets the method group of its factory, which it invokes only when Lock
			// finds no free entry with an equal description.
			renderTargetCache = new ResourcePool<RenderTargetWithReadView, RenderTargetDesc>(this.CreateRenderTarget);
			structuredBufferCache = new ResourcePool<ReadWriteStructuredBuffer, WriteableStructuredBufferDesc>(this.CreateStructuredBuffer);
			depthBufferCache = new ResourcePool<DepthBufferWithReadView, DepthBufferDesc>(this.CreateDepthBuffer);
			rawBufferCache = new ResourcePool<ReadWriteRawBuffer, WriteableRawBufferDesc>(this.CreateRawBuffer);
			volumeCache = new ResourcePool<WriteableVolumeTexturetWithReadView, RenderVolumeDesc>(this.CreateVolume);
			msaaRenderTargetCache = new ResourcePool<MsaaRenderTargetWithReadView, MsaaRenderTargetDesc>(this.CreateMsaaRenderTarget);
		}

		/// <summary>
		/// The returned entry is already locked and converts implicitly to the resource; it is not
		/// reused until the pool's Unlock is called with that resource.
		/// </summary>
		public ResourcePoolEntry<RenderTargetWithReadView, RenderTargetDesc> LockRenderTarget(RenderTargetDesc description) {
			return renderTargetCache.Lock(description);
		}

		public ResourcePoolEntry<DepthBufferWithReadView, DepthBufferDesc> LockDepthStencil(DepthBufferDesc description) {
			return depthBufferCache.Lock(description);
		}

		public ResourcePoolEntry<ReadWriteStructuredBuffer,WriteableStructuredBufferDesc> LockWriteableStructuredBuffer(WriteableStructuredBufferDesc description) {
			return structuredBufferCache.Lock(description);
		}

		public ResourcePoolEntry<WriteableVolumeTexturetWithReadView, RenderVolumeDesc> LockVolume(RenderVolumeDesc description) {
			return volumeCache.Lock(description);
		}

		public ResourcePoolEntry<MsaaRenderTargetWithReadView, MsaaRenderTargetDesc> LockMsaaRenderTarget(MsaaRenderTargetDesc description) {
			return msaaRenderTargetCache.Lock(description);
		}

		/// <summary>
		/// Disposing a pool disposes every resource it holds, locked or not, so entries still in
		/// use become invalid.
		/// </summary>
		public void Dispose() {
			renderTargetCache.Dispose();
			structuredBufferCache.Dispose();
			depthBufferCache.Dispose();
			rawBufferCache.Dispose();
			volumeCache.Dispose();
			msaaRenderTargetCache.Dispose();
		}
	}
}
