/*
 * Output node that presents a source texture, a set of layer draw callbacks, or both to the splash
 * form's swapchain each frame. The constructor wraps the swapchain's render view in a frame buffer
 * and creates a Vector4 constant buffer. AssignContainer creates the Texture, Brightness and
 * Layers inputs that Evaluate reads. When there is no texture and no layers, Evaluate only clears
 * the window to black.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Player.BootStrap.Misc;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using BlendState = SeldaVik.Graphics.Direct3D11.BlendState;
using Buffer = SharpDX.Direct3D11.Buffer;
using DepthStencilTexture2dReadWriteView = SeldaVik.Graphics.Direct3D11.DepthStencilTexture2dReadWriteView;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "Window", Category = "Outputs", SubCategory = "DX11", Author = "nodeauthor",
        AlwaysRun = true, SystemName = "flt.root.dx11.window", Header = "OutputWindow", Help = "Creates a new output Window for a DirectX11 Texture")]
    public class RenderWindowNode : IRootNodeInstance
    {
        private readonly IFileSystem fileSystem;
        private IDataSink<SeldaVik.Graphics.Direct3D11.Texture2dReadView> texturein;
        private IDataCollector<SeldaVik.Graphics.Direct3D11.RenderFunction> layers;
        private IRootNodeContainer container;
        private IDataSink<float> luma;
        private Direct3D11GraphicsDevice newDevice;
        private Direct3D11GraphicsContext newContext;
        private FormWithSplashScreen splash;
        private SwapChainTexture2d swapchain;
        private FrameBuffer frameBuffer;
        private DynamicConstantBuffer constantBuffer;

        public RenderWindowNode(Direct2DRenderContext d2dContext, Direct3D11GraphicsDevice newDevice, IFileSystem fileSystem, FormWithSplashScreen splash)
        {
            this.splash = splash;
            this.swapchain = splash.swapchain;

            this.fileSystem = fileSystem;
            this.newDevice = newDevice;
            this.newContext = newDevice.GraphicsContext;
            // Holds the brightness value that Evaluate writes before drawing the texture.
            this.constantBuffer = newDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector4>();
            this.frameBuffer = FrameBuffer.FromRenderViews(swapchain.RenderView);
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            this.texturein = container
                .CreateDataSink<Texture2dReadView>("Texture");

            // Defaults to 1.0 when nothing is connected.
            this.luma = container.CreateDataSink<float>("Brightness", 1.0f);

            this.layers = container
                .CreateDataSinkCollector<RenderFunction>("Layers");
        }

        bool first = true;

        public void Evaluate()
        {
            var tex = texturein.Value;
            var ctx = (DeviceContext)this.newContext;

            // Pipeline state is pushed only when something will be drawn, and the matching
            // PopState is inside this same branch.
            if (tex != null || layers.Value.Count > 0)
            {
                this.newContext.PushState(this.newDevice.RenderStates.Default);
                this.newContext.AttachNullLayout(PrimitiveTopology.TriangleList);
                this.newContext.SetPipelineState(this.newDevice.DefaultShaders.GetFullScreenTriangleTexture());

                if (tex != null)
                {
                    // The frame buffer is pushed only when a texture is drawn and popped under the
                    // same condition below, so pushes and pops stay paired. Layers drawn without a
                    // texture use whatever frame buffer is already current.
                    this.newDevice.GraphicsContext.PushFrameBuffer(frameBuffer);
                    this.newContext.SetPipelineState(this.newDevice.DefaultShaders.GetFullScreenTriangleTexture_Constant());

                    // Brightness is copied into all four components and bound at slot 0 of the
                    // pixel stage; for example, 0.5 gives (0.5, 0.5, 0.5, 0.5).
                    newContext.WriteConstantBuffer(constantBuffer, new Vector4(luma.Value, luma.Value, luma.Value, luma.Value));
                    newContext.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);
                    newContext.ResourceBindings.AttachTextureReadView(tex, 0, ResourceBindingStageFlags.Pixel);
                    // Three vertices form one triangle under the TriangleList topology set above.
                    this.newContext.DrawPoints(3, 0);
                    // Unbinding slot 0 means the source texture is no longer attached as a
                    // pixel-shader input while the layers draw.
                    newContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
                }
                else
                {
                    // Without a source texture, the swapchain is cleared so the layers start from
                    // black.
                    ctx.ClearRenderTargetView(swapchain.RenderView, Color4.Black);
                }

                var list = layers.Value;
                // Layers are invoked in collection order, and each receives the same graphics
                // context.
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].Invoke(this.newContext);
                }

                if (tex != null)
                {
                    this.newDevice.GraphicsContext.PopFrameBuffer();
                    ctx.ClearRenderTargetsAndDepthStencil();
                }

                newContext.PopState();
            }
            else
            {
                ctx.ClearRenderTargetView(swapchain.RenderView, Color4.Black);
            }
        }

        /// <summary>
        /// Only the constant buffer created here is released; the swapchain is taken from the
        /// splash form.
        /// </summary>
        public void Dispose()
        {
            constantBuffer.Dispose();
        }
    }
}
