/*
 * Holds per-layer render state and the constant buffers that carry it to shaders. Camera and
 * opacity each live on a stack whose bottom entry (the default camera, opacity 1) is pushed in the
 * constructor; each push or pop changes the current value and rewrites the matching dynamic buffer
 * at once. The world matrix and frame-buffer size are written on request, and AttachBuffers binds
 * all four buffers to the ConstantSlots indices for all stages. Public fields carry views and
 * settings for render actions to read. RenderLayerCommand wraps one RenderLayerItem so an encoder
 * can run its action later against this context.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using SharpDX;

    using SeldaVik.Core;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Interop;
    using Utilities = SeldaVik.Core.Utilities;

    public sealed unsafe class RenderLayerContext : System.IDisposable
    {
        /// <summary>
        /// The top of opacityStack is mirrored in opacity, and the top of cameraStack in camera, so
        /// reads need no Peek.
        /// </summary>
        private Stack<float> opacityStack = new Stack<float>();
        private float opacity = 1.0f;
        private Stack<Camera> cameraStack = new Stack<Camera>();
        private Camera defaultCamera = new Camera();

        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer cameraBuffer;
        private CameraConstantBuffer cameraInnerData;

        private DynamicConstantBuffer worldBuffer;
        private DynamicConstantBuffer opacityBuffer;
        private DynamicConstantBuffer textureSizeBuffer;
        private Camera camera;

        public SharpDX.Size2 FrameBufferSize { get; private set; }
        public int RenderSliceIndex { get; set; }

        private RenderPhaseType renderPhase;

        public RenderLayerContext(Direct3D11GraphicsDevice graphicsDevice, Direct3D11GraphicsContext graphicsContext)
        {
            this.graphicsDevice = graphicsDevice;

            // Seeding the bottom entries lets a pop after a matched push always Peek a value;
            // popping the bottom entry too empties the stack, and Stack.Peek then throws
            // InvalidOperationException.
            cameraStack.Push(defaultCamera);
            this.camera = defaultCamera;

            opacityStack.Push(1.0f);

            // Local copies are needed so their addresses can be taken to give the buffers their
            // first contents: the default camera's data and opacity 1.
            var cameraConstantBuffer = defaultCamera.CameraConstantBuffer;
            var opacityConstant = opacity;

            this.cameraBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(Marshal.SizeOf<CameraConstantBuffer>(), (System.IntPtr)(&cameraConstantBuffer));
            this.worldBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // Four bytes hold exactly one float, the current opacity.
            this.opacityBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer(4, (System.IntPtr)(&opacityConstant));
            this.textureSizeBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();

            // Every context starts in the forward phase until a caller sets RenderPhase.
            renderPhase = RenderPhaseType.Forward;
        }

        public RenderPhaseType RenderPhase
        {
            get { return renderPhase; }
            set
            {
                renderPhase = value;
            }
        }

        public int FrameIndex { get; set; }

        public Texture2dRenderView RenderView;
        public Texture2dUnorderedView TextureWriteView;
        public StructuredBufferWriteView StructuredBufferWriteView;
        public StructuredBufferWriteView StructuredBufferWriteView2;
        public RawBufferWriteView RawBufferWriteView;
        public Texture3dUnorderedView VolumeWriteView;
        public Texture3dRenderView VolumeRenderView;
        public Texture2dReadView OpacityMask;
        public Texture2dReadView DepthReadView;

        public Dispatcher CustomDispatcher;
        public Direct3D11GraphicsContext GraphicsContext => graphicsDevice.GraphicsContext;
        public Camera Camera => camera;
        public float Opacity => opacity;

        public Plane? ClipPlane;

        public void PushCamera(Direct3D11GraphicsContext graphicsContext, Camera camera)
        {
            this.cameraStack.Push(camera);
            this.camera = camera;
            WriteCamera(graphicsContext);
        }

        public void PopCamera(Direct3D11GraphicsContext graphicsContext)
        {
            this.cameraStack.Pop();
            this.camera = this.cameraStack.Peek();
            WriteCamera(graphicsContext);
        }

        /// <summary>
        /// Multiply scales the current value, Add offsets it, and any other mode replaces it; with
        /// a current 0.5 and a push of 0.5, Multiply gives 0.25 and Add gives 1.0. Results are not
        /// clamped, so Add can exceed 1.
        /// </summary>
        public void PushOpacity(Direct3D11GraphicsContext graphicsContext, float opacity, OpacityOperationMode mode)
        {
            float newOpacity;
            if (mode == OpacityOperationMode.Multiply)
            {
                newOpacity = this.opacity * opacity;
            }
            else if (mode == OpacityOperationMode.Add)
            {
                newOpacity = this.opacity + opacity;
            }
            else
            {
                newOpacity = opacity;
            }

            this.opacityStack.Push(newOpacity);
            this.opacity = newOpacity;
            WriteOpacity(graphicsContext);
        }

        public void PopOpacity(Direct3D11GraphicsContext graphicsContext)
        {
            this.opacityStack.Pop();
            this.opacity = this.opacityStack.Peek();
            WriteOpacity(graphicsContext);
        }

        /// <summary>
        /// A transposed copy is uploaded to bridge SharpDX's row-major Matrix and HLSL's default
        /// column-major packing; 64 bytes is its 16 floats.
        /// </summary>
        public void SetWorldMatrix(Direct3D11GraphicsContext graphicsContext, ref Matrix matrix)
        {
            Matrix transposedMatrix;
            Matrix.Transpose(ref matrix, out transposedMatrix);
            graphicsContext.WriteConstantBufferIntPtr(worldBuffer, (void*)&transposedMatrix, 64);
        }

        /// <summary>
        /// Only binds the buffers; their contents are whatever was last written, so values should
        /// be set before drawing.
        /// </summary>
        public void AttachBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(textureSizeBuffer, ConstantSlots.FrameBufferSizeSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(worldBuffer, ConstantSlots.WorldConstantBufferSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cameraBuffer, ConstantSlots.CameraConstantBufferSlot, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(opacityBuffer, ConstantSlots.OpacityConstantBufferSlot, ResourceBindingStageFlags.All);
        }

        /// <summary>
        /// The camera fills the reused cameraInnerData struct, which is then copied into the GPU
        /// buffer.
        /// </summary>
        private void WriteCamera(Direct3D11GraphicsContext graphicsContext)
        {
            camera.SetConstantBuffer(ref cameraInnerData, true);
            graphicsContext.WriteConstantBuffer(cameraBuffer, ref cameraInnerData);
        }

        private void WriteOpacity(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.WriteConstantBuffer(opacityBuffer, ref opacity);
        }

        /// <summary>
        /// The shader-side vector holds size and reciprocal size; 1920x1080 becomes (1920, 1080,
        /// about 0.000521, about 0.000926). A zero width or height makes the reciprocal infinite.
        /// </summary>
        public void SetFrameBufferSize(Direct3D11GraphicsContext graphicsContext, SharpDX.Size2 outputSize)
        {
            this.FrameBufferSize = outputSize;
            var frameSize = new Vector4((float)outputSize.Width, (float)outputSize.Height, 1.0f / outputSize.Width, 1.0f / outputSize.Height);
            graphicsContext.WriteConstantBuffer(textureSizeBuffer, ref frameSize);
        }

        /// <summary>
        /// Releases only the four constant buffers this context created; cameras and the public
        /// view fields are left to their owners.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref cameraBuffer);
            Utilities.SafeDispose(ref opacityBuffer);
            Utilities.SafeDispose(ref worldBuffer);
            Utilities.SafeDispose(ref textureSizeBuffer);
        }
    }

    /// <summary>
    /// Execute ignores the graphicsContext it is given and runs the item's action with the layer
    /// context stored when the command was created.
    /// </summary>
    public struct RenderLayerCommand : IGraphicsCommand
    {
        public RenderLayerContext layerContext;
        public RenderLayerItem item;

        public string Name => item.Name;

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            item.RenderAction.Invoke(layerContext);
        }
    }
}
