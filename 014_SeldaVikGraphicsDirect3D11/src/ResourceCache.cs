using System;

namespace SeldaVik.Graphics.Direct3D11 {
	using Core;

	using SharpDX;
	using SharpDX.Direct3D11;
	using SharpDX.DXGI;

	using BaseGraphicsSystem = SeldaVik.Core.Graphics;

	/// <summary>
	/// A value that is used when creating shader view descriptions for Depth Buffers.
	/// </summary>
	public struct DepthBufferDesc : IEquatable<DepthBufferDesc> {

		public Size2 Size;
		public DepthFormat Format;

		/// <summary>
		/// The pool reuses an entry only when Equals matches, so every field that changes the
		/// created resource must be compared here.
		/// </summary>
		public bool Equals(DepthBufferDesc other) {
			return Size == other.Size &&
				Format == other.Format;
		}
	}

	/// <summary>
	/// A collection of a depth stencil resource at its different stages,
	/// as read, render and depth view enabled resource.
	/// </summary>
	public sealed class DepthBufferWithReadView : IDisposable {

		private Texture2dReadView readview;
		private Texture2dDepthView depthView;
		private FrameBufferView framebuffer;

		public Texture2dReadView ReadView { get { return readview; } }

		public Texture2dDepthView DepthView { get { return depthView; } }

		public FrameBufferView FrameBuffer { get { return framebuffer; } }

		public DepthBufferWithReadView(Texture2dReadView readview, Texture2dDepthView depthView) {
			this.readview = readview;
			this.depthView = depthView;
			// The frame buffer wraps the depth view and is built once; it is not disposed here.
			this.framebuffer = new FrameBufferView(depthView);
		}

		/// <summary>
		/// Creates a Depth Buffer and its member resource views from a <see cref="DepthStencil2d"/>
		/// instance and a <see cref="DepthFormat"/> format value.
		/// </summary>
		/// <param name="depthStencil">The original depth stencil object for which the views translate into</param>
		/// <param name="depthFormat">The depth format, used when creating the Read View</param>
		public static DepthBufferWithReadView FromDepthStencil(DepthStencil2d depthStencil, DepthFormat depthFormat) {
			// The read view uses the shader-readable form of the depth format, while the depth
			// view is acquired without a format.
			return new DepthBufferWithReadView(
				readview: depthStencil.AcquireReadView((Format)depthFormat.GetShaderViewFormat()),
				depthView: depthStencil.AcquireDepthView());
		}

		/// <summary>
		/// Disposes only the views; the depth stencil they were acquired from is not owned by this
		/// object.
		/// </summary>
		public void Dispose() {
			readview.Dispose();
			depthView.Dispose();
		}
	}

	/// <summary>
	/// A value that is used when creation a write-enabled structured buffer view.
	/// </summary>
	public struct WriteableStructuredBufferDesc : IEquatable<WriteableStructuredBufferDesc> {

		public int ElementCount;
		public int ElementSize;
		public StructuredBufferWriteViewOption WriteViewOption;

		/// <summary>
		/// Two descriptions with the same sizes but different write view options are separate pool
		/// entries.
		/// </summary>
		public bool Equals(WriteableStructuredBufferDesc other) {
			return ElementCount == other.ElementCount &&
				ElementSize == other.ElementSize && 
				WriteViewOption == other.WriteViewOption;
		}
	}

	/// <summary>
	/// A value that is used when creation a write-enabled raw buffer view.
	/// </summary>
	public struct WriteableRawBufferDesc : IEquatable<WriteableRawBufferDesc> {

		public int Size;
		public RawBufferReadFlags ReadFlags;

		public bool Equals(WriteableRawBufferDesc other) {
			return Size == other.Size &&
				ReadFlags == other.ReadFlags;
		}
	}

	public sealed class ReadWriteStructuredBuffer : IDisposable {

		StructuredBufferReadView readview;
		StructuredBufferWriteView writeView;

		public StructuredBufferReadView ReadView { get { return readview; } }

		public StructuredBufferWriteView WriteView { get { return writeView; } }

		public ReadWriteStructuredBuffer(StructuredBufferReadView readview, StructuredBufferWriteView writeView) {
			this.readview = readview;
			this.writeView = writeView;
		}

		public static ReadWriteStructuredBuffer FromBuffer(WriteableStructuredBuffer buffer, StructuredBufferWriteViewOption writeViewOption = StructuredBufferWriteViewOption.Default) {
			// Only the views are kept; the buffer itself is not held by this object.
			return new ReadWriteStructuredBuffer(buffer.AcquireReadView(), buffer.AcquireWriteView(writeViewOption));
		}

		public void Dispose() {
			readview.Dispose();
			writeView.Dispose();
		}
	}

	public sealed class ReadWriteRawBuffer : IDisposable {

		WriteableRawBuffer rawBuffer;
		RawBufferReadView readview;
		RawBufferWriteView writeView;

		public WriteableRawBuffer Buffer { get { return rawBuffer; } }

		public RawBufferReadView ReadView { get { return readview; } }

		public RawBufferWriteView WriteView { get { return writeView; } }

		/// <summary>
		/// Unlike the structured wrapper, this one owns the buffer and disposes it along with both
		/// views.
		/// </summary>
		public ReadWriteRawBuffer(WriteableRawBuffer rawBuffer) {
			this.rawBuffer = rawBuffer;
			this.readview = rawBuffer.AcquireReadView();
			this.writeView = rawBuffer.AcquireWriteView();
		}

		public void Dispose() {
			rawBuffer.Dispose();
			readview.Dispose();
			writeView.Dispose();
		}
	}

	/// <summary>
	/// A value that is used when creation a render target view description.
	/// </summary>
	public struct RenderTargetDesc : IEquatable<RenderTargetDesc> {

		public Size2 Size;
		public Format Format;
		public bool MipChain;
		public bool IsComputeVisible;
		public bool MipChainSliceAccess;

		/// <summary>
		/// All five fields take part in matching, so a mip-chain target with slice access is never
		/// handed out for a request without it.
		/// </summary>
		public bool Equals(RenderTargetDesc other) {
			return Size == other.Size &&
				Format == other.Format &&
				MipChain == other.MipChain &&
				IsComputeVisible == other.IsComputeVisible &&
				MipChainSliceAccess == other.MipChainSliceAccess;
		}
	}

	/// <summary>
	/// A collection of a color read-write resource at its different stages,
	/// as read, render and unordered view enabled resource.
	/// </summary>
	public sealed class RenderTargetWithReadView : IDisposable {

		private Texture2dReadView readview;
		private Texture2dRenderView renderview;
		private Texture2dUnorderedView unorderedView;
		private FrameBufferView framebuffer;
		private Texture2dReadView[] mipSliceReadViews;
		private Texture2dRenderView[] mipSliceRenderViews;

		/// <summary>
		/// Top-level single mip Read View
		/// </summary>
		public Texture2dReadView ReadView { get { return readview; } }
		
		/// <summary>
		/// Top-level single mip Render View
		/// </summary>
		public Texture2dRenderView RenderView { get { return renderview; } }

		public Texture2dUnorderedView UnorderedView { get { return unorderedView; } }

		public FrameBufferView FrameBuffer { get { return framebuffer; } }

		public Texture2dReadView[] MipReadSliceViews { get { return mipSliceReadViews; } }
		public Texture2dRenderView[] MipRenderSliceViews { get { return mipSliceRenderViews; } }

		private RenderTargetWithReadView(Texture2dReadView readview, Texture2dRenderView renderview, Texture2dUnorderedView unorderedView) {
			this.readview = readview;
			this.renderview = renderview;
			this.unorderedView = unorderedView;
			this.framebuffer = new FrameBufferView(renderview);
		}

		/// <summary>
		/// Constructs an enclosing object of a RenderTarget2d and its shader views.
		/// </summary>
		public static RenderTargetWithReadView FromRenderTarget(RenderTarget2d renderTarget, bool useMipSlice) {
			Texture2dUnorderedView unorderedView = null;
			// An unordered view exists only for compute-visible targets; otherwise UnorderedView
			// stays null.
			if(renderTarget.IsComputeVisible) {
				unorderedView = renderTarget.AcquireUnorderedView(renderTarget.Format);
			}
			var rt = new RenderTargetWithReadView(renderTarget.AcquireReadView(), renderTarget.AcquireRenderView(), unorderedView);
			// Per-mip view arrays stay null unless requested; SafeDisposeAll is relied on to
			// accept that null.
			if (useMipSlice) {
				rt.mipSliceReadViews = renderTarget.GetIndividualMipReadViews();
				rt.mipSliceRenderViews = renderTarget.GetIndividualMipRenderViews();
			}
			return rt;
		}

		public void Dispose() {
			// SafeDispose with ref, so a second Dispose does not dispose the same view twice.
			SeldaVik.Core.Utilities.SafeDispose(ref readview);
			SeldaVik.Core.Utilities.SafeDispose(ref renderview);
			SeldaVik.Core.Utilities.SafeDispose(ref unorderedView);
			SeldaVik.Core.Utilities.SafeDisposeAll(mipSliceReadViews);
			SeldaVik.Core.Utilities.SafeDisposeAll(mipSliceRenderViews);
		}
	}

	public struct MsaaRenderTargetDesc : IEquatable<MsaaRenderTargetDesc> {

		public Size2 Size;
		public SharpDX.DXGI.Format Format;
		public BaseGraphicsSystem.MsaaSampleCount SampleCount;

		public bool Equals(MsaaRenderTargetDesc other) {
			return Size == other.Size &&
				Format ==  other.Format &&
				SampleCount == other.SampleCount;
		}
	}

	public sealed class MsaaRenderTargetWithReadView : IDisposable {

		private Texture2dReadView msaaReadView;
		private Texture2dRenderView msaaRenderView;
		private FrameBufferView framebuffer;

		public Texture2dReadView MsaaReadView { get { return msaaReadView; } }

		public Texture2dRenderView MsaaRenderView { get { return msaaRenderView; } }

		public FrameBufferView FrameBuffer { get { return framebuffer; } }

		public MsaaRenderTargetWithReadView(Texture2dRenderView msaaRenderView, Texture2dReadView msaaReadView) {
			this.msaaRenderView = msaaRenderView;
			this.msaaReadView = msaaReadView;
			framebuffer = new FrameBufferView(msaaRenderView);
		}

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref msaaRenderView);
			SeldaVik.Core.Utilities.SafeDispose(ref msaaReadView);
		}
	}

	/// <summary>
	/// A value that is used when creation a write-enabled render target volume texture.
	/// </summary>
	public struct RenderVolumeDesc : IEquatable<RenderVolumeDesc> {

		public Int3 Size;
		public SharpDX.DXGI.Format Format;
		public VolumeWriteMode WriteMode;

		public bool Equals(RenderVolumeDesc other) {
			return Size == other.Size &&
				Format == other.Format &&
				WriteMode == other.WriteMode;
		}
	}

	public sealed class WriteableVolumeTexturetWithReadView : IDisposable {

		private Texture3dReadView readview;
		private Texture3dRenderView renderview;
		private Texture3dUnorderedView unorderedView;
		private FrameBufferView framebuffer;

		public Texture3dReadView ReadView { get { return readview; } }

		public Texture3dRenderView RenderView { get { return renderview; } }

		public Texture3dUnorderedView UnorderedView { get { return unorderedView; } }

		public FrameBufferView FrameBuffer { get { return framebuffer; } }

		/// <summary>
		/// Returns a read-only volume of dimensions (Width,Height,Depth) from the base read view.
		/// </summary>
		public Int3 Size {
			get {
				// Size is read from the parent texture of the read view, so it reflects the
				// texture actually created rather than the request.
				var desc = readview.ParentTexture.Description;
				return new Int3(desc.Width, desc.Height, desc.Depth);
			}
		}

		public WriteableVolumeTexturetWithReadView(Texture3dReadView readview, Texture3dRenderView renderview, Texture3dUnorderedView unorderedView) {
			this.readview = readview;
			this.renderview = renderview;
			this.unorderedView = unorderedView;
			// Volumes made from a writeable texture have no render view, so FrameBuffer stays null
			// for them.
			if(this.renderview != null) {
				this.framebuffer = new FrameBufferView(renderview);
			}
		}

		public static WriteableVolumeTexturetWithReadView FromRenderTarget(RenderTarget3d renderTarget) {
			Texture3dUnorderedView uav = null;
			if (renderTarget.IsComputeVisible) {
				uav = renderTarget.AcquireUnorderedView();
			}
			return new WriteableVolumeTexturetWithReadView(renderTarget.AcquireReadView(), renderTarget.AcquireRenderView(), uav);
		}

		public static WriteableVolumeTexturetWithReadView FromWriteableTexture(WriteableTexture3d writeTexture) {
			return new WriteableVolumeTexturetWithReadView(writeTexture.AcquireReadView(), null, writeTexture.AcquireUnorderedView());
		}

		public void Dispose() {
			// The read view is always present; the other two may be null and are cleared after
			// disposal.
			readview.Dispose();
			if (renderview != null) {
				renderview.Dispose();
				renderview = null;
			}
			if (unorderedView != null) {
				unorderedView.Dispose();
				unorderedView = null;
			}
		}
	}
}
