/*
 * Wraps a SharpDX DeviceContext1 and routes render work through it. Render states and frame
 * buffers sit on two stacks: after a pop, the new top is reapplied, or a default when the stack is
 * empty. Draws, dispatches, clears, resolves and copies go straight to the context, while writes
 * to dynamic buffers use map, write and unmap calls imported from a native DLL. Three nested
 * helpers hold the same context: Query drives GPU queries, Readback copies resources into
 * temporary staging buffers or encodes textures as images, and ResourceBinding binds or unbinds
 * buffers, samplers and views on any shader stages chosen by flags.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.IO;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

using SeldaVik.Graphics.Direct3D11.Texture;

using SeldaVik.Graphics.Direct3D11.LowLevel;

using SeldaVik.Graphics.Direct3D11.Queries;

#endregion

namespace SeldaVik.Graphics.Direct3D11
{
  /// <summary>
  /// The helper objects keep their own references to the same context, so state set through them
  /// and through this class ends up in one pipeline.
  /// </summary>
  public class Direct3D11GraphicsContext
  {
    #region Private Members

    /// <summary>
    /// The single context that every method and every nested helper issues commands to; it is
    /// assigned once in the constructor.
    /// </summary>
    private DeviceContext1 deviceContext;
    /// <summary>
    /// Fallback state that is applied when the render state stack is empty, and also applied once
    /// at construction.
    /// </summary>
    private RenderState defaultRenderState;
    private ResourceBinding resourceBinding;
    private Readback readBack;
    private Query queries;

    /// <summary>
    /// The top entry is the render state currently in force; the stack grows only through PushState
    /// and shrinks only through PopState.
    /// </summary>
    private Stack<RenderState> renderStateStack = new Stack<RenderState>();
    /// <summary>
    /// The top entry is the attached frame buffer; the stack is changed only by PushFrameBuffer and
    /// PopFrameBuffer.
    /// </summary>
    private Stack<FrameBufferView> frameBufferStack = new Stack<FrameBufferView>();

    /// <summary>
    /// Starts as FrameBufferView.Null and is never reassigned here; ApplyCurrentFrameBuffer
    /// attaches it once the stack is empty.
    /// </summary>
    private FrameBufferView defaultFrameBuffer = FrameBufferView.Null;

    #endregion

    #region Constructor

    /// <summary>
    /// Only deviceContext and defaultRenderState are checked for null; graphicsDevice is passed on
    /// unchecked to Readback and Query.
    /// </summary>
    public Direct3D11GraphicsContext(
      Direct3D11GraphicsDevice graphicsDevice, DeviceContext1 deviceContext, RenderState defaultRenderState)
    {
      if (deviceContext == null)
      {
        throw new ArgumentNullException("deviceContext");
      }

      if (defaultRenderState == null)
      {
        throw new ArgumentNullException("defaultRenderState");
      }

      this.deviceContext = deviceContext;

      this.defaultRenderState = defaultRenderState;
      // Applying the default state before any push gives the context a known render state from the
      // start, which is the same state that PopState returns to once the stack is empty.
      this.defaultRenderState.Apply(this.deviceContext);

      // All three helpers receive the same context; Readback and Query also receive the device,
      // which Readback uses to create staging buffers and to encode images.
      this.resourceBinding = new ResourceBinding(this.deviceContext);
      this.readBack = new Readback(graphicsDevice, this.deviceContext);
      this.queries = new Query(graphicsDevice, this.deviceContext);
    }

    #endregion

    #region Props

    /// <summary>
    /// Exposes the raw COM pointer of the context; the write methods below pass it to the native
    /// buffer functions.
    /// </summary>
    public IntPtr NativePointer
    {
      get { return this.deviceContext.NativePointer; }
    }
    #endregion

    #region Methods

    #region Public
    /// <summary>
    /// Pushes the state and applies it at once, so the new state takes effect without a separate
    /// call; each push should be matched by one PopState.
    /// </summary>
    public void PushState(RenderState state)
    {
      this.renderStateStack.Push(state);
      state.Apply(this.deviceContext);
    }

    /// <summary>
    /// Reapplies the current top, or the default state, without changing the stack; this is useful
    /// after other code has altered the device state directly.
    /// </summary>
    public void RestoreState()
    {
      if(renderStateStack.Count > 0)
      {
        renderStateStack.Peek().Apply(this.deviceContext);
      }
      else
      {
        this.defaultRenderState.Apply(this.deviceContext);
      }
    }

    /// <summary>
    /// Stack.Pop throws InvalidOperationException when the stack is empty. For example, after
    /// pushes of A then B, the first pop applies A and the second applies defaultRenderState.
    /// </summary>
    public void PopState()
    {
      this.renderStateStack.Pop();
      if (renderStateStack.Count > 0)
      {
        renderStateStack.Peek().Apply(this.deviceContext);
      }
      else
      {
        this.defaultRenderState.Apply(this.deviceContext);
      }
    }

    /// <summary>
    /// Stack.Peek throws InvalidOperationException when no frame buffer has been pushed; unlike
    /// SetViewportFromFrameBuffer, this method has no explicit check.
    /// </summary>
    public FrameBufferView FrameBuffer()
    {
      return frameBufferStack.Peek(); 
    }

    /// <summary>
    /// Sets the value that stencil tests compare against on the output merger; it persists until it
    /// is set again or the context state is cleared.
    /// </summary>
    public void SetStencilReference(int referenceValue)
    {
      deviceContext.OutputMerger.DepthStencilReference = referenceValue;
    }

    public int GetStencilReference()
    {
      return deviceContext.OutputMerger.DepthStencilReference;
    }

    /// <summary>
    /// The frame buffer is attached right after the push, so FrameBuffer() and the bound targets
    /// agree.
    /// </summary>
    public void PushFrameBuffer(FrameBufferView frameBuffer)
    {
      if (frameBuffer == null)
      {
        throw new ArgumentNullException("frameBuffer");
      }
      frameBufferStack.Push(frameBuffer);
      frameBuffer.Attach(deviceContext);
    }

    /// <summary>
    /// Uses the viewport stored on the top frame buffer and throws InvalidOperationException with a
    /// message when the stack is empty.
    /// </summary>
    public void SetViewportFromFrameBuffer()
    {
      if(frameBufferStack.Count == 0)
      {
        throw new InvalidOperationException("No attached frame buffer");
      }
      deviceContext.Rasterizer.SetViewport(frameBufferStack.Peek().Viewport);
    }

    public void SetViewport(ViewportF viewport)
    {
      deviceContext.Rasterizer.SetViewport(viewport);
    }

    /// <summary>
    /// Stack.Pop throws when the stack is empty; otherwise the next frame buffer down, or
    /// defaultFrameBuffer, is reattached at once.
    /// </summary>
    public void PopFrameBuffer()
    {
      frameBufferStack.Pop();
      ApplyCurrentFrameBuffer();
    }

    /// <summary>
    /// Also serves to reattach the current targets after something else has unbound them.
    /// </summary>
    public void ApplyCurrentFrameBuffer()
    {
      if (frameBufferStack.Count > 0)
      {
        frameBufferStack.Peek().Attach(this.deviceContext);
        return;
      }
      defaultFrameBuffer.Attach(this.deviceContext);
    }

    /// <summary>
    /// Delegates to a context extension method that is named for clearing the bound pipeline
    /// shaders.
    /// </summary>
    public void ClearPipelineState()
    {
      DeviceContextExtensionMethods.ClearPipelineShaders(deviceContext);
    }

    /// <summary>
    /// Forwards to the ref overload so that there is only one path that applies a pipeline state.
    /// </summary>
    public void SetPipelineState(PipelineState pipelineState)
    {
      SetPipelineStateRef(ref pipelineState);
    }

    public void SetPipelineStateRef(ref PipelineState pipelineState)
    {
      pipelineState.Apply(this.deviceContext);
    }

    /// <summary>
    /// Binds no pixel shader; a draw then runs without a pixel stage.
    /// </summary>
    public void DisablePixelShader()
    {
      deviceContext.PixelShader.Set(null);
    }

    /// <summary>
    /// Binds only the compute shader; its resources and views are bound separately through
    /// ResourceBindings.
    /// </summary>
    public void SetComputeState(ComputeShaderResource computeShader)
    {
      deviceContext.ComputeShader.Set(computeShader.Shader);
    }
    #endregion

    #region Bind/Detach

    /// <summary>
    /// Returns false for a null geometry. If no input layout is found for its layout slot, nothing
    /// is attached and the input layout left on the context is unchanged.
    /// </summary>
    public bool TryAttachGeometry(Geometry geometry, GeometryBindingContext bindingContext)
    {
      if(geometry == null)
      {
        return false;
      }

      // The layout is set first and geometry.Attach runs only when that succeeds, so a geometry is
      // never attached without a matching layout.
      var result = TrySetGeometryLayout(geometry, bindingContext);
      if (result)
      {
        geometry.Attach(this);
      }
      return result;
    }

    public bool TrySetGeometryLayout(Geometry geometry, GeometryBindingContext bindingContext)
    {
      // Looks up the layout by the geometry's LayoutSlotId in the given binding context; on a miss
      // the context's input layout is left as it was.
      if(bindingContext.TryGetLayout(geometry.LayoutSlotId, out InputLayout layout))
      {
        deviceContext.InputAssembler.InputLayout = layout;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Clears the input layout and sets only the topology, for draws that take no vertex input from
    /// bound buffers.
    /// </summary>
    public void AttachNullLayout(PrimitiveTopology topology)
    {
      deviceContext.InputAssembler.PrimitiveTopology = topology;
      deviceContext.InputAssembler.InputLayout = null;
    }
    #endregion

    #region Drawing
    
    public void SetPrimitiveTopology(PrimitiveTopology topology)
    {
      deviceContext.InputAssembler.PrimitiveTopology = topology;
    }

    /// <summary>
    /// firstIndex is passed as the start vertex location, so the points drawn run from firstIndex
    /// to firstIndex + pointCount - 1.
    /// </summary>
    public void DrawPoints(int pointCount, int firstIndex = 0)
    {
      deviceContext.Draw(pointCount, firstIndex);
    }

    /// <summary>
    /// Both the start vertex and the start instance are 0.
    /// </summary>
    public void DrawPointsInstanced(int pointCount, int instanceCount)
    {
      deviceContext.DrawInstanced(pointCount, instanceCount, 0, 0);
    }

    /// <summary>
    /// The argument layout at offset in the buffer follows the D3D11 DrawInstancedIndirect rules;
    /// offset is in bytes.
    /// </summary>
    public void DrawInstancedIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
    {
      deviceContext.DrawInstancedIndirect(buffer, offset);
    }

    /// <summary>
    /// Reads the three thread-group counts from the buffer at byte offset offset.
    /// </summary>
    public void DispatchIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
    {
      deviceContext.DispatchIndirect(buffer, offset);
    }

    /// <summary>
    /// Calls DrawIndexedInstancedIndirect, which needs an index buffer to be bound.
    /// </summary>
    public void DrawIndexedIndirect(SharpDX.Direct3D11.Buffer buffer, int offset = 0)
    {
      deviceContext.DrawIndexedInstancedIndirect(buffer, offset);
    }

    /// <summary>
    /// countX is used directly as the X group count, with Y and Z set to 1.
    /// </summary>
    public void DispatchX(int countX)
    {
      deviceContext.Dispatch(countX, 1, 1);
    }

    /// <summary>
    /// The X group count passed to Dispatch is MathUtils.iDivUp(groupCountX, groupSize); Y and Z
    /// are 1.
    /// </summary>
    public void DispatchX(int groupCountX, int groupSize)
    {
      deviceContext.Dispatch(MathUtils.iDivUp(groupCountX, groupSize), 1, 1);
    }

    /// <summary>
    /// Each axis group count is iDivUp of the matching width or height and size; Z is 1.
    /// </summary>
    public void DispatchXY(Size2 groupCountXY, Size2 groupSizeXY)
    {
      deviceContext.Dispatch(
        MathUtils.iDivUp(groupCountXY.Width, groupSizeXY.Width), 
        MathUtils.iDivUp(groupCountXY.Height, groupSizeXY.Height),
        1);
    }

    /// <summary>
    /// Width and Height are used directly as group counts, with no division.
    /// </summary>
    public void DispatchXY(Size2 groupCountXY)
    {
      deviceContext.Dispatch(groupCountXY.Width, groupCountXY.Height, 1);
    }

    /// <summary>
    /// Works like DispatchXY but applies iDivUp on all three axes from Int3 values.
    /// </summary>
    public void DispatchXYZ(Int3 groupCountXYZ, Int3 groupSizeXYZ)
    {
      deviceContext.Dispatch(
        MathUtils.iDivUp(groupCountXYZ.X, groupSizeXYZ.X),
        MathUtils.iDivUp(groupCountXYZ.Y, groupSizeXYZ.Y),
        MathUtils.iDivUp(groupCountXYZ.Z, groupSizeXYZ.Z));
    }
    #endregion

    #region Write

    /// <summary>
    /// Maps the buffer through the native helper, copies elements 0 to elementCount - 1 from data
    /// into it, then unmaps it. elementCount should not exceed data.Length.
    /// </summary>
    public void WriteStructuredBuffer<T>(DynamicStructuredBuffer structuredBuffer, T[] data, int elementCount)
      where T : struct
    {
      SharpDX.Utilities.Write(
        NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, structuredBuffer.NativePointer),
        data, 0, elementCount);
      // The unmap must follow the copy; the pointer from the map call is valid only until this
      // unmap.
      NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, structuredBuffer.NativePointer);
    }

    /// <summary>
    /// A default-usage buffer is updated with UpdateSubresource instead of being mapped, and the
    /// whole array is copied.
    /// </summary>
    public void WriteStructuredBuffer<T>(DefaultStructuredBuffer structuredBuffer, T[] data)
      where T : struct
    {
      this.deviceContext.UpdateSubresource(data, structuredBuffer);
    }

    /// <summary>
    /// Forwards to the ref overload so the struct is written from a single place.
    /// </summary>
    public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, T data)
      where T : struct
    {
      WriteConstantBuffer(constantBuffer, ref data);
    }

    /// <summary>
    /// Works like the dynamic structured buffer write but always copies all data.Length elements.
    /// </summary>
    public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, T[] data)
      where T : struct
    {
      SharpDX.Utilities.Write(
        NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer),
        data, 0, data.Length);
      NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer);
    }

    /// <summary>
    /// Utilities.Write copies Utilities.SizeOf&lt;T&gt;() bytes of data to the mapped pointer
    /// between the map and unmap calls.
    /// </summary>
    public void WriteConstantBuffer<T>(DynamicConstantBuffer constantBuffer, ref T data)
      where T : struct
    {
      IntPtr dataPtr =
        NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer);
      SharpDX.Utilities.Write(dataPtr, ref data);
      NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, constantBuffer.NativePointer);
    }

    /// <summary>
    /// The same native map and unmap pair used for constant buffers is used here for a dynamic
    /// vertex buffer; elementCount elements are copied from index 0.
    /// </summary>
    public void WriteVertexBuffer<T>(DynamicVertexBuffer vertexBuffer, T[] data, int elementCount)
       where T : struct
    {
      SharpDX.Utilities.Write(
        NativeMethods.flt_dx11_map_cbuffer_data(this.deviceContext.NativePointer, vertexBuffer.NativePointer),
        data, 0, elementCount);
      NativeMethods.flt_dx11_unmap_cbuffer_data(this.deviceContext.NativePointer, vertexBuffer.NativePointer);
    }

    /// <summary>
    /// Maps subresource 0 with WriteDiscard and returns its data pointer; ds wraps the same memory.
    /// The caller must call UnmapTexture1d before the texture is used on the GPU.
    /// </summary>
    public IntPtr MapTexture1d(DynamicTexture1d texture, out DataStream ds)
    {
      return deviceContext.MapSubresource(texture, 0,
        MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out ds).DataPointer;
    }

    public void UnmapTexture1d(DynamicTexture1d texture)
    {
      deviceContext.UnmapSubresource(texture, 0);
    }

    /// <summary>
    /// Returns the mapped pointer as it is; the caller writes through it and must then call
    /// UnmapRawBuffer on the same buffer.
    /// </summary>
    public IntPtr MapRawBuffer(DynamicRawBuffer rawBuffer)
    {
      return NativeMethods.flt_dx11_map_cbuffer_data(deviceContext.NativePointer, rawBuffer.NativePointer);
    }

    public void UnmapRawBuffer(DynamicRawBuffer rawBuffer)
    {
      NativeMethods.flt_dx11_unmap_cbuffer_data(deviceContext.NativePointer, rawBuffer.NativePointer);
    }

    /// <summary>
    /// Passes size bytes from data to the native write function in one call, with no managed map
    /// step; data must stay valid for the duration of the call.
    /// </summary>
    public unsafe void WriteConstantBufferIntPtr(DynamicConstantBuffer constantBuffer, void* data, int size)
    {
      NativeMethods.flt_dx11_write_cbuffer_data(
        this.deviceContext.NativePointer, constantBuffer.NativePointer, data, size);
    }

    /// <summary>
    /// Uses the same native write function as WriteConstantBufferIntPtr, this time for a dynamic
    /// structured buffer.
    /// </summary>
    public unsafe void WriteStructuredBufferIntPtr(DynamicStructuredBuffer structuredBuffer, void* data, int size)
    {
      NativeMethods.flt_dx11_write_cbuffer_data(
        this.deviceContext.NativePointer, structuredBuffer.NativePointer, data, size);
    }

    /// <summary>
    /// Delegates to the buffer's own Write; the ref overload below makes the same call.
    /// </summary>
    public void WriteConstantBuffer<T>(DefaultConstantBuffer constantBuffer, T data)
      where T : struct
    {
      constantBuffer.Write(this.deviceContext, ref data);
    }

    public void WriteConstantBuffer<T>(DefaultConstantBuffer constantBuffer, ref T data)
      where T : struct
    {
      constantBuffer.Write(this.deviceContext, ref data);
    }

    /// <summary>
    /// For buffers the region's left and right are byte offsets. For example, a 16-byte T at
    /// location 32 updates bytes 32 to 48 of subresource 0.
    /// </summary>
    public void Write<T>(WriteableRawBuffer rawBuffer, ref T data, int location) where T : struct
    {
      this.deviceContext.UpdateSubresource(
        ref data, (SharpDX.Direct3D11.Buffer)rawBuffer, 0, 0, 0, new ResourceRegion(
          location, 0, 0, location + Utilities.SizeOf<T>(), 1, 1));
    }

    #endregion

    #region Clear

    /// <summary>
    /// Takes the color by value and forwards it to the ref overload.
    /// </summary>
    public void ClearRenderTarget(Texture2dRenderView renderView, Color4 color)
    {
      ClearRenderTarget(renderView, ref color);
    }

    public void ClearRenderTarget(Texture2dRenderView renderView, ref Color4 color)
    {
      deviceContext.ClearRenderTargetView(renderView, color);
    }

    public void ClearRenderTarget(Texture3dRenderView renderView, ref Color4 color)
    {
      deviceContext.ClearRenderTargetView(renderView, color);
    }

    public void ClearRenderTarget(Texture3dRenderView renderView, Color4 color)
    {
      ClearRenderTarget(renderView, ref color);
    }

    /// <summary>
    /// Always clears both depth and stencil; there is no way to clear only one of them here.
    /// </summary>
    public void ClearDepth(Texture2dDepthView depthView, float depth, byte stencil)
    {
      deviceContext.ClearDepthStencilView(depthView,
        DepthStencilClearFlags.Depth |
        DepthStencilClearFlags.Stencil, depth, stencil);
    }

    /// <summary>
    /// new Int4(value) repeats value in all four components that are handed to the view clear.
    /// </summary>
    public void ClearWriteView(StructuredBufferWriteView writeView, int value)
    {
      deviceContext.ClearUnorderedAccessView(writeView.View, new Int4(value));
    }

    public void ClearWriteView(RawBufferWriteView writeView, int value)
    {
      deviceContext.ClearUnorderedAccessView(writeView.View, new Int4(value));
    }

    /// <summary>
    /// The float overload builds a Vector4 that repeats value in all four components.
    /// </summary>
    public void ClearWriteView(Texture3dUnorderedView writeView, float value)
    {
      deviceContext.ClearUnorderedAccessView(writeView.View, new Vector4(value, value, value, value));
    }

    #endregion 

    #region Resolve

    /// <summary>
    /// Resolves subresource 0 into subresource 0, using the MSAA target's format for both.
    /// </summary>
    public void ResolveMultisampledResource(RenderTarget2d msaaTarget, RenderTarget2d resolvedTarget)
    {
      deviceContext.ResolveSubresource(msaaTarget, 0, resolvedTarget, 0, msaaTarget.Format);
    }

    /// <summary>
    /// Resolves between the textures behind the views and takes the format from the MSAA view's
    /// description rather than from the texture.
    /// </summary>
    public void ResolveMultisampledResource(Texture2dRenderView msaaTarget, Texture2dRenderView resolvedTarget)
    {
      deviceContext.ResolveSubresource(msaaTarget.ParentTexture, 0, resolvedTarget.ParentTexture, 0,
        msaaTarget.View.Description.Format);
    }
    #endregion

    #region BuildMipChain

    /// <summary>
    /// GenerateMips works from the view's top mip; the D3D11 rules require the resource to be
    /// created with the generate-mips option.
    /// </summary>
    public void BuildMipChain(Texture2dReadView readView)
    {
      deviceContext.GenerateMips(readView.View);
    }

    /// <summary>
    /// ClearState resets the context but leaves both stacks unchanged, so RestoreState and
    /// ApplyCurrentFrameBuffer can later reapply what they hold.
    /// </summary>
    public void CleareState()
    {
      deviceContext.ClearState();
    }

    /// <summary>
    /// Calls Flush on the context, which submits queued commands.
    /// </summary>
    public void FlushCommandList()
    {
      deviceContext.Flush();
    }

    #endregion

    #region Copy
    /// <summary>
    /// CopyResource copies the whole texture behind each view, so both textures must match in size
    /// and format.
    /// </summary>
    public void Copy(Texture3dReadView source, Texture3dReadView destination)
    {
      deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
    }

    /// <summary>
    /// Copies only into the resource of the frame buffer's first render target; any other targets
    /// are left unchanged.
    /// </summary>
    public void Copy(Texture2dReadView source, FrameBufferView destination)
    {
      deviceContext.CopyResource(source.ParentTexture, destination.RenderTargets[0].Resource);
    }

    public void Copy(Texture2dReadView source, Texture2dRenderView destination)
    {
      deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
    }

    public void Copy(Texture2dReadView source, Texture2dReadView destination)
    {
      deviceContext.CopyResource(source.ParentTexture, destination.ParentTexture);
    }

    /// <summary>
    /// A staging copy like this one is how the texture's data reaches the CPU, through
    /// Readback.AcquireReader.
    /// </summary>
    public void Copy(Texture2dReadView readView, StagingTexture2d staging)
    {
      deviceContext.CopyResource(readView.ParentTexture, staging);
    }

    public void Copy(IndexBufferReadView source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source.Buffer, staging);
    }

    public void Copy(VertexBufferReadView source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source.Buffer, staging);
    }

    public void Copy(StructuredBufferReadView source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source.ParentBuffer, staging);
    }

    public void Copy(RawBufferReadView source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source.ParentBuffer, staging);
    }

    public void Copy(WriteableRawBuffer source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source, staging);
    }

    public void Copy(WriteableRawBuffer source, WriteableRawBuffer dest)
    {
      deviceContext.CopyResource(source, dest);
    }

    public void Copy(WriteableStructuredBuffer source, StagingBuffer staging)
    {
      deviceContext.CopyResource(source, staging);
    }

    /// <summary>
    /// Writes the hidden counter of the view's UAV as a 32-bit value into rawBuffer at byte offset
    /// location, which D3D11 requires to be a multiple of 4.
    /// </summary>
    public void CopyStructureCount(StructuredBufferWriteView writeView,
      WriteableRawBuffer rawBuffer, int location)
    {
      deviceContext.CopyStructureCount(rawBuffer, location, writeView.View);
    }

    /// <summary>
    /// Copies bytes sourceLocation to sourceLocation + length into destination, starting at
    /// destinationLocation. For example, 64, 256, 32 copies source bytes 64 to 96 to destination
    /// byte 256.
    /// </summary>
    public void CopyBufferRegion(SharpDX.Direct3D11.Buffer source, int sourceLocation,
      SharpDX.Direct3D11.Buffer destination, int destinationLocation, int length)
    {
      deviceContext.CopySubresourceRegion(
        source, 0,
        new ResourceRegion(sourceLocation, 0, 0, sourceLocation + length, 1, 1),
        destination, 0, destinationLocation, 0, 0);
    }

    public void CopyTextureRegionToSlice(
      SharpDX.Direct3D11.Texture2D source, int sourceX, int sourceY, Size2 size,
      SharpDX.Direct3D11.Texture2D destination, int destinationSliceIndex)
    {
      // Gets the subresource index of mip 0 of the given array slice in destination; the discarded
      // out value is the mip size.
      var sliceStart = destination.CalculateSubResourceIndex(0, destinationSliceIndex, out int _);

      // Copies the rectangle that starts at sourceX and sourceY, with the given width and height,
      // from source mip 0 into the top-left corner of that slice.
      deviceContext.CopySubresourceRegion(
        source, 0,
        new ResourceRegion(sourceX, sourceY, 0, sourceX + size.Width, sourceY + size.Height, 1), 
        destination, sliceStart, 0, 0, 0);
    }

    /// <summary>
    /// The region spans SizeOf&lt;T&gt; bytes from destinationLocation, so an 8-byte T at 40 writes
    /// bytes 40 to 48.
    /// </summary>
    public void CopyToBuffer<T>(T source, SharpDX.Direct3D11.Buffer destination, int destinationLocation)
      where T : struct
    {
      deviceContext.UpdateSubresource(
        ref source, destination, 0, 0, 0, new ResourceRegion(
        destinationLocation, 0, 0, destinationLocation + Utilities.SizeOf<T>(), 1, 1));
    }

    /// <summary>
    /// Always writes from byte 0 onward; for example, 10 elements of 12 bytes fill bytes 0 to 120.
    /// </summary>
    public void CopyArrayToBuffer<T>(T[] source, SharpDX.Direct3D11.Buffer destination) 
      where T : struct
    {
      deviceContext.UpdateSubresource(
        source, destination, 0, 0, 0, new ResourceRegion(0, 0, 0, source.Length*Utilities.SizeOf<T>(), 1, 1));
    }

    /// <summary>
    /// Gives callers the underlying DeviceContext for calls that this class doesn't wrap.
    /// </summary>
    public static explicit operator DeviceContext(Direct3D11GraphicsContext context)
    {
      return context.deviceContext;
    }
    #endregion

    public Query Queries
    {
      get { return queries; }
    }

    public Readback ReadbackPipeline
    {
      get { return readBack; }
    }

    public ResourceBinding ResourceBindings
    {
      get { return resourceBinding; }
    }

    #endregion

    #region Private Classes

    /// <summary>
    /// Each method passes its query to the owning context, so begin, end and polling all run on the
    /// same context.
    /// </summary>
    public class Query
    {
      private SharpDX.Direct3D11.DeviceContext deviceContext;
      private Direct3D11GraphicsDevice device;

      public Query(Direct3D11GraphicsDevice device, DeviceContext deviceContext)
      {
        this.device = device;
        this.deviceContext = deviceContext; 
      }

      /// <summary>
      /// Begin and EndTimeRange bracket the commands to be timed; results are polled later with
      /// TryGetTimeRange.
      /// </summary>
      public void BeginTimeRange(SingleTimeRangeQuery query)
      {
        query.Begin(this.deviceContext);
      }

      public void EndTimeRange(SingleTimeRangeQuery query)
      {
        query.End(this.deviceContext);
      }

      /// <summary>
      /// Returns whatever the query's TryGetData returns for the elapsed time.
      /// </summary>
      public bool TryGetTimeRange(SingleTimeRangeQuery query, out System.TimeSpan result)
      {
        return query.TryGetData(this.deviceContext, out result);
      }

      public bool TryGetTimeRange(SingleTimeRangeQuery query, out double start, out double end)
      {
        return query.TryGetData(this.deviceContext, out start, out end);
      }

      public void BeginPipelineStats(PipelineStatisticsQuery query)
      {
        query.Begin(this.deviceContext);
      }

      public void EndPipelineStats(PipelineStatisticsQuery query)
      {
        query.End(this.deviceContext);
      }

      public bool TryGetPipelineStats(PipelineStatisticsQuery query, out QueryDataPipelineStatistics result)
      {
        return query.TryGetData(this.deviceContext, out result);
      }

      public bool TryGetOcclusion(OcclusionQuery query, out long result)
      {
        return query.TryGetData(this.deviceContext, out result);
      }

      public void BeginOcclusion(OcclusionQuery query)
      {
        query.Begin(this.deviceContext);
      }

      public void EndOcclusion(OcclusionQuery query)
      {
        query.End(this.deviceContext);
      }

      /// <summary>
      /// Disjoint queries are begun and ended directly on the context rather than through the query
      /// object.
      /// </summary>
      public void BeginDisjoint(DisjointQuery query)
      {
        this.deviceContext.Begin(query);
      }

      public void EndDisjoint(DisjointQuery query)
      {
        this.deviceContext.End(query);
      }

      /// <summary>
      /// Only End is called, since a D3D11 timestamp query records one point and takes no Begin.
      /// </summary>
      public void SetTimeStamp(TimestampQuery query)
      {
        this.deviceContext.End(query);
      }

      public bool TryGetTimestamp(TimestampQuery query, out long result)
      {
        return query.TryGetData(this.deviceContext, out result);
      }

      public bool TryGetDisjoint(DisjointQuery query, out QueryDataTimestampDisjoint result)
      {
        return query.TryGetData(this.deviceContext, out result);
      }
    }

    /// <summary>
    /// Each debug read allocates a staging buffer, copies the source into it, reads from it and
    /// then disposes it, so each call repeats that whole cycle.
    /// </summary>
    public class Readback
    {
      private DeviceContext deviceContext;
      private Direct3D11GraphicsDevice device;

      public Readback(Direct3D11GraphicsDevice device, DeviceContext deviceContext)
      {
        this.device = device;
        this.deviceContext = deviceContext;
      }

      public T[] ReadStructuredBufferDebug<T>(WriteableStructuredBuffer buffer) where T : struct
      {
        T[] rVal;
        // The staging size is ElementCount * ElementSize bytes, for example 100 elements of 16
        // bytes gives 1600 bytes.
        using (StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.ElementCount * buffer.ElementSize))
        {
          deviceContext.CopyResource(buffer, staging);
          using (BufferStreamReader reader = staging.AcquireReadStream(deviceContext))
          {
            // Reads exactly ElementCount elements of T from the start of the stream.
            rVal = reader.DataStream.ReadRange<T>(buffer.ElementCount);
          }
        }
        
        return rVal;
      }

      public T[] ReadBufferDebug<T>(SharpDX.Direct3D11.Buffer buffer) where T : struct
      {
        T[] rVal;
        using (StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.Description.SizeInBytes))
        {
          deviceContext.CopyResource(buffer, staging);
          using (BufferStreamReader reader = staging.AcquireReadStream(deviceContext))
          {
            // The element count uses integer division, so a 100-byte buffer read as a 16-byte T
            // gives 6 elements and leaves the last 4 bytes unread.
            rVal = reader.DataStream.ReadRange<T>(buffer.Description.SizeInBytes/Utilities.SizeOf<T>());
          }
        }

        return rVal;
      }

      public T ReadScalarDebug<T>(SharpDX.Direct3D11.Buffer buffer, int location = 0) where T : struct
      {
        T rVal;
        using (StagingBuffer staging = device.ResourceFactory.CreateStagingBuffer(buffer.Description.SizeInBytes))
        {
          deviceContext.CopyResource(buffer, staging);
          using (BufferStreamReader reader = staging.AcquireReadStream(deviceContext))
          {
            // location is a byte position in the staging copy, and a single T is read from there.
            reader.DataStream.Position = location;
            rVal = reader.DataStream.Read<T>();
          }
        }
        return rVal;
      }

      /// <summary>
      /// Returns the reader without disposing it; the caller owns it and must dispose it.
      /// </summary>
      public Texture2dStreamReader AcquireReader(StagingTexture2d stagingTexture, int mipSlice, int arraySlice)
      {
        return stagingTexture.AcquireReadStream(this.deviceContext, mipSlice, arraySlice);
      }

      /// <summary>
      /// Any exception from SaveToMemory is caught, and the result becomes false with a default
      /// result.
      /// </summary>
      public bool TryGetImage(Texture2dReadView texture, ImageFormat imageFormat, out img_memory_result result)
      {
        try
        {
          result = DirectXTexLib.SaveToMemory(device, texture, imageFormat);
          return true;
        }
        catch
        {
          result = default(img_memory_result);
          return false;
        }
      }

      /// <summary>
      /// Puts the texture on the clipboard as an image; false when it can't be encoded or the
      /// clipboard refuses it.
      /// </summary>
      public bool TryCopyToClipboard(Texture2dReadView texture, ImageFormat imageFormat)
      {
        img_memory_result image;
        if (!TryGetImage(texture, imageFormat, out image))
          return false;
        // The encoded image is disposed on every path after encoding succeeds, whether or not the
        // clipboard accepts it.
        using (image)
        {
          try
          {
            // A new ClipboardService is created on each call, and any exception it throws becomes
            // a false result.
            new SeldaVik.Core.Input.ClipboardService().SetImage(image.data.Pointer, image.data.Size);
            return true;
          }
          catch
          {
            return false;
          }
        }
      }
    }

    /// <summary>
    /// Each bind method checks the six stage flags independently, so Vertex | Pixel binds to both
    /// stages and a flag with no stage bits binds nothing.
    /// </summary>
    public class ResourceBinding
    {
      #region Private Members

      private DeviceContext1 deviceContext;
      /// <summary>
      /// Holds 128 entries that each wrap a zero pointer; it is passed where null views are needed
      /// to unbind a range of slots.
      /// </summary>
      private ComArray<ShaderResourceView> nullShaderViews;
      /// <summary>
      /// A one-entry array whose native pointer AttachNativeView overwrites on each call, so every
      /// call replaces the pointer from the last one.
      /// </summary>
      private ComArray<ShaderResourceView> tempViewBinder;
      private UnorderedAccessView[] nullUavs;
      /// <summary>
      /// Eight null render target views that ResetOutputMerger passes to unbind every color target.
      /// </summary>
      private RenderTargetView[] zero = new RenderTargetView[8];

      #endregion

      #region Constructor

      public ResourceBinding(DeviceContext1 deviceContext)
      {
        this.deviceContext = deviceContext;

        // Filled through the non-generic ComArray.Set so each slot holds a wrapper around
        // IntPtr.Zero.
        this.nullShaderViews = new ComArray<ShaderResourceView>(128);
        for (int i = 0; i < 128; i++)
        {
          ((ComArray)nullShaderViews).Set(i, new SharpDX.ComObject(IntPtr.Zero));
        }

        this.nullUavs = new UnorderedAccessView[64];

        this.tempViewBinder = new ComArray<ShaderResourceView>(1);
        for (int i = 0; i < 1; i++)
        {
          this.tempViewBinder[i] = new ShaderResourceView(IntPtr.Zero);
        }
      }
      #endregion

      /// <summary>
      /// Passes the view by reference to native code, which reads it and binds it to the context.
      /// </summary>
      public void AttachGeometryView(ref GeometryView view)
      {
        NativeMethods.flt_dx11_attach_geometry_view(this.deviceContext.NativePointer, ref view);
      }

      /// <summary>
      /// Binds the whole table in one native call; DetachTable below makes the matching unbind call
      /// with the same table.
      /// </summary>
      public void AttachTable(ref ResourceBindingTable table)
      {
        NativeMethods.flt_dx11_attach_resource_table(this.deviceContext.NativePointer, ref table);
      }

      public void DetachTable(ref ResourceBindingTable table)
      {
        NativeMethods.flt_dx11_detach_resource_table(this.deviceContext.NativePointer, ref table);
      }

      /// <summary>
      /// Binds the sampler at the same slot on every selected stage.
      /// </summary>
      public void AttachSampler(
        SharpDX.Direct3D11.SamplerState samplerState, int slot, ResourceBindingStageFlags stageFlags)
      {

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetSampler(slot, samplerState);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetSampler(slot, samplerState);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetSampler(slot, samplerState);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetSampler(slot, samplerState);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetSampler(slot, samplerState);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetSampler(slot, samplerState);
        }
      }

      /// <summary>
      /// Uses the slot and stages stored on the buffer itself; the overloads below take them as
      /// arguments.
      /// </summary>
      public void AttachConstantBufferToDefault(DynamicConstantBuffer buffer)
      {
        AttachConstantBufferNative(buffer, buffer.DefaultBindSlot, buffer.DefaultBindStages);
      }

      public void AttachConstantBufferToDefault(UnmanagedDynamicConstantBuffer buffer)
      {
        AttachConstantBufferNative(buffer, buffer.DefaultBindSlot, buffer.DefaultBindStages);
      }

      public void AttachConstantBuffer(DynamicConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags)
      {
        AttachConstantBufferNative(buffer, slot, stageFlags);
      }

      public void AttachConstantBuffer(ImmutableConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags)
      {
        AttachConstantBufferNative(buffer, slot, stageFlags);
      }

      public void AttachConstantBuffer(DefaultConstantBuffer buffer, int slot, ResourceBindingStageFlags stageFlags)
      {
        AttachConstantBufferNative(buffer, slot, stageFlags);
      }

      /// <summary>
      /// Takes the base Buffer type so that every constant buffer kind shares this one path.
      /// </summary>
      private void AttachConstantBufferNative(SharpDX.Direct3D11.Buffer buffer, int slot, ResourceBindingStageFlags stageFlags)
      {
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetConstantBuffer(slot, buffer);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetConstantBuffer(slot, buffer);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetConstantBuffer(slot, buffer);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetConstantBuffer(slot, buffer);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetConstantBuffer(slot, buffer);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetConstantBuffer(slot, buffer);
        }
      }

      /// <summary>
      /// The buffers fill consecutive slots starting at slot on each selected stage.
      /// </summary>
      public void AttachConstantBuffers(int slot, ResourceBindingStageFlags stageFlags,
        params SharpDX.Direct3D11.Buffer[] buffers)
      {
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetConstantBuffers(slot, buffers);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetConstantBuffers(slot, buffers);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetConstantBuffers(slot, buffers);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetConstantBuffers(slot, buffers);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetConstantBuffers(slot, buffers);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetConstantBuffers(slot, buffers);
        }
      }

      /// <summary>
      /// Element i goes to slot startSlot + i; a null entry unbinds its slot.
      /// </summary>
      public void AttachBufferReadViews(
        StructuredBufferReadView[] readView, int startSlot, ResourceBindingStageFlags stageFlags)
      {
        for(int i = 0; i < readView.Length; ++i)
        {
          AttachBufferReadView(readView[i], startSlot + i, stageFlags);
        }
      }

      /// <summary>
      /// Binds an arbitrary native SRV pointer by placing it in tempViewBinder and then binding one
      /// view at slot on each selected stage.
      /// </summary>
      public void AttachNativeView(
        IntPtr nativePointer, int slot, ResourceBindingStageFlags stageFlags)
      {
        tempViewBinder[0].NativePointer = nativePointer;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResources(slot, 1, tempViewBinder);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResources(slot, 1, tempViewBinder);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResources(slot, 1, tempViewBinder);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResources(slot, 1, tempViewBinder);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResources(slot, 1, tempViewBinder);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResources(slot, 1, tempViewBinder);
        }
      }

      /// <summary>
      /// A null readView binds null, which unbinds the slot on the selected stages.
      /// </summary>
      public void AttachBufferReadView(StructuredBufferReadView readView, int slot, ResourceBindingStageFlags stageFlags)
      {
        ShaderResourceView view = (readView != null) ? readView.View : null;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, view);
        }
      }

      public void AttachBufferReadView(RawBufferReadView readView, int slot, ResourceBindingStageFlags stageFlags)
      {
        ShaderResourceView view = (readView != null) ? readView.View : null;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, view);
        }
      }

      /// <summary>
      /// initialCount is passed as the UAV's initial counter value along with the view.
      /// </summary>
      public void AttachBufferWriteViewCompute(StructuredBufferWriteView writeView, int slot, int initialCount)
      {
        UnorderedAccessView view = (writeView != null) ? writeView.View : null;
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, view, initialCount);
      }

      public void AttachBufferWriteViewCompute(RawBufferWriteView writeView, int slot)
      {
        UnorderedAccessView view = (writeView != null) ? writeView.View : null;
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, view);
      }

      public void AttachTextureReadView(Texture1dReadView readView, int slot, ResourceBindingStageFlags stageFlags)
      {
        ShaderResourceView view = (readView != null) ? readView.View : null;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, view);
        }
      }

      public void AttachTextureReadView(Texture2dReadView readView, int slot, ResourceBindingStageFlags stageFlags)
      {
        ShaderResourceView view = (readView != null) ? readView.View : null;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, view);
        }
      }

      public void AttachTextureReadView(Texture3dReadView readView, int slot, ResourceBindingStageFlags stageFlags)
      {
        ShaderResourceView view = (readView != null) ? readView.View : null;
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, view);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, view);
        }
      }

      /// <summary>
      /// Unbinds one slot per selected stage; use DetachResourceReadViews for a range of slots.
      /// </summary>
      public void DetachResourceReadView(int slot, ResourceBindingStageFlags stageFlags)
      {
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResource(slot, null);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResource(slot, null);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResource(slot, null);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResource(slot, null);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResource(slot, null);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResource(slot, null);
        }
      }

      /// <summary>
      /// The null array holds 128 entries, so viewCount must not exceed 128.
      /// </summary>
      public void DetachResourceReadViews(int startSlot, int viewCount, ResourceBindingStageFlags stageFlags)
      {
        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Vertex))
        {
          deviceContext.VertexShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Domain))
        {
          deviceContext.DomainShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Hull))
        {
          deviceContext.HullShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Geometry))
        {
          deviceContext.GeometryShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Pixel))
        {
          deviceContext.PixelShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }

        if (stageFlags.ContainsFlags(ResourceBindingStageFlags.Compute))
        {
          deviceContext.ComputeShader.SetShaderResources(startSlot, viewCount, nullShaderViews);
        }
      }

      public void AttachComputeTextureWriteView(Texture2dUnorderedView unorderedView, int slot)
      {
        UnorderedAccessView view = (unorderedView != null) ? unorderedView.View : null;
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, view);
      }

      public void AttachComputeTextureWriteView(Texture3dUnorderedView unorderedView, int slot)
      {
        UnorderedAccessView view = (unorderedView != null) ? unorderedView.View : null;
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, view);
      }

      public void DetachComputeResourceWriteView(int slot)
      {
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, null);
      }

      /// <summary>
      /// Works like DetachComputeResourceWriteView but also passes an initial counter value of 0.
      /// </summary>
      public void DetachWriteViewCompute(int slot)
      {
        deviceContext.ComputeShader.SetUnorderedAccessView(slot, null, 0);
      }

      public void AttachTextureWriteViewToOutputMerger(Texture2dUnorderedView unorderedView, int slot)
      {
        deviceContext.OutputMerger.SetUnorderedAccessView(
            slot, (unorderedView != null) ? unorderedView.View : null);
      }

      /// <summary>
      /// uavCount is passed as the third argument of SetUnorderedAccessView, which takes it as the
      /// UAV's initial counter value.
      /// </summary>
      public void AttachBufferWriteViewToOutputMerger(StructuredBufferWriteView unorderedView, int slot, int uavCount)
      {
        UnorderedAccessView view = (unorderedView != null) ? unorderedView.View : null;
        deviceContext.OutputMerger.SetUnorderedAccessView(slot, view, uavCount);
      }

      public void ResetOutputMerger()
      {
        // Passing null for depth together with eight null views unbinds every output merger
        // target.
        deviceContext.OutputMerger.SetTargets(null, zero);
      }

      /// <summary>
      /// Unbinds SRV slots 0 to 127 on all six stages at once, whatever flags were used to bind
      /// them.
      /// </summary>
      public void ClearInputResources()
      {
        deviceContext.VertexShader.SetShaderResources(0, 128, nullShaderViews);
        deviceContext.HullShader.SetShaderResources(0, 128, nullShaderViews);
        deviceContext.DomainShader.SetShaderResources(0, 128, nullShaderViews);
        deviceContext.GeometryShader.SetShaderResources(0, 128, nullShaderViews);
        deviceContext.PixelShader.SetShaderResources(0, 128, nullShaderViews);
        deviceContext.ComputeShader.SetShaderResources(0, 128, nullShaderViews);
      }
    }

    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the security stack walk on each call into the native
    /// DLL.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class NativeMethods
    {
      // The name of the native DLL in which the method is defined.
      private const string dllName = "flt.dx11.dll";

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern Result flt_dx11_try_create_shader(
        IntPtr device, ShaderByteCodeType byteCodeType, IntPtr byteCode, int byteCodeSize, out IntPtr result);

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern Result flt_dx11_try_create_input_layout(
        IntPtr device, IntPtr elements, int numElements, IntPtr byteCode, int bytecodeSize, out IntPtr result);

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern void flt_dx11_attach_resource_table(
        IntPtr context, ref ResourceBindingTable table);

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern void flt_dx11_detach_resource_table(
        IntPtr context, ref ResourceBindingTable table);

      /// <summary>
      /// Copies p_length bytes from p_data into the buffer in a single native call.
      /// </summary>
      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern unsafe void flt_dx11_write_cbuffer_data(
        IntPtr p_context, IntPtr p_buffer, void* p_data, int p_length);

      /// <summary>
      /// Returns a writable pointer into the buffer, which must be released with
      /// flt_dx11_unmap_cbuffer_data on the same context and buffer.
      /// </summary>
      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern IntPtr flt_dx11_map_cbuffer_data(
        IntPtr p_context, IntPtr p_buffer);

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern void flt_dx11_unmap_cbuffer_data(
        IntPtr p_context, IntPtr p_buffer);

      [DllImport(dllName, CharSet = CharSet.Unicode)]
      public static extern void flt_dx11_attach_geometry_view(
        IntPtr p_context, ref GeometryView p_view);
    }

    #endregion
  }
}
