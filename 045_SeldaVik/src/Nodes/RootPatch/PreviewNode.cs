/*
 * Draws an incoming DirectX 11 texture into a swap chain bound to an editor-supplied window
 * handle, presenting it once per evaluation. AssignContainer creates the pins and parameters, and
 * AssignControl then wraps the handle in a Windows Forms control, builds the swap chain and hooks
 * its Resize event. Evaluate renders a full-screen triangle with gray or luma shading, or clears
 * to black when nothing is connected, then presents. Resizing either resizes the swap chain in
 * place or rebuilds it for a new handle. Resizing/Resized and Presenting/Presented events bracket
 * those steps for outside listeners.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using System;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Category = "Outputs", SubCategory = "DX11", Name = "Preview", Author = "daldetro", AlwaysRun = true, SystemName = "flt.root.dx11.preview", DoNotCollect = true, Header = "OutputWindow", Help ="Creates a preview tab for a DirectX11 Texture, this tab is embedded in the editor, use Window (Outputs DX11) to have a separate render window")]
    [Content("TextureView", ContentAttributeType.Texture)]
    public class PreviewNode : IRootNodeInstance,
                               IPreviewNodeInstance,
                               Core.Input.IFlareControlState
    {
        /// <summary>
        /// The device supplies the full-screen primitives and shading; the context supplies the
        /// target and state stacks and the device used to create swap chains.
        /// </summary>
        private readonly RenderDevice device;
        private readonly RenderContext context;
        
        /// <summary>
        /// Created in AssignContainer, so these stay null until it has run.
        /// </summary>
        private INodeParameter<string> key;
        private INodeParameter<bool> gray;
        private INodeParameter<float> luma;

        /// <summary>
        /// Read on every Evaluate and by TextureView; a null Value means no texture is connected.
        /// </summary>
        private IDataSink<IDxTexture2D> texturein;

        /// <summary>
        /// Picks the cube face drawn in Evaluate; AssignContainer registers it with the container
        /// as a property.
        /// </summary>
        public int Index { get; set; }
        public string Name
        {
            get
            {
                // Depends on AssignContainer having set the container.
                return container.Title.Value;
            }
        }

        /// <summary>
        /// Publishes this instance as its own state, so consumers of the pin read control state
        /// from the node.
        /// </summary>
        private IEventSourcePin<Core.Input.IFlareControlState> controlpin;
        private Control ctrl;
        private DX11SwapChain swapchain;
        private Core.Input.FlareControl flareControl;
        public Core.Input.FlareControl AttachedControl
        {
            get
            {
                return this.flareControl;
            }
        }

        private IRootNodeContainer container;

        public PreviewNode(RenderDevice device,RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        /// <summary>
        /// Returns null without a texture, otherwise the input's shader view; the Content attribute
        /// names this property.
        /// </summary>
        public SharpDX.Direct3D11.ShaderResourceView TextureView
        {
            get
            {
                if(this.texturein.Value == null)
                {
                    return null;
                }
                return this.texturein.Value.ShaderView;
            }
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            this.controlpin = container.CreateEventSource<Core.Input.IFlareControlState>("Control");
            this.controlpin.SetState(this);
            
            this.key = container.CreateParameter<string>("Key", "preview");

            this.texturein = container.CreateDataSink<IDxTexture2D>("Texture");
            this.gray = container.CreateParameter<bool>("As Gray", false);
            this.luma = container.CreateParameter<float>("Luma", 1.0f);

            // The expression lets the container identify the Index property rather than just read
            // its value.
            container.RegisterProperty(this, () => Index);
        }

        public string Key
        {
            get
            {
                return this.key.Value;
            }
        }
        

        /// <summary>
        /// Handle the swap chain was last built for in ResizeAndDispatch; AssignControl leaves it
        /// at zero, so the first resize afterwards rebuilds instead of resizing.
        /// </summary>
        private IntPtr currenthandle = IntPtr.Zero;

        /// <summary>
        /// Calling again disposes the previous swap chain before building one for the new handle.
        /// </summary>
        public void AssignControl(IntPtr ctrl)
        {
            this.ctrl = Control.FromHandle(ctrl);
            this.flareControl = new Core.Input.FlareControl(this.ctrl);
            

            if (this.swapchain != null)
            {
                this.swapchain.Dispose();
            }
            // Eight-bit RGBA back buffer with a sample count of one, so no multisampling.
            this.swapchain = DX11SwapChain.FromHandle(this.context.Device,this.ctrl.Handle, SharpDX.DXGI.Format.R8G8B8A8_UNorm, new SharpDX.DXGI.SampleDescription(1, 0));

            this.ctrl.Resize += ctrl_Resize;
        }

        /// <summary>
        /// Resizing fires before the swap chain changes and Resized after it, so handlers see the
        /// old buffers and then the new ones.
        /// </summary>
        private void ResizeAndDispatch()
        {
            if (this.swapchain != null)
            {
                if (this.Resizing != null)
                {
                    this.Resizing(this, new EventArgs());
                }
                // Same handle: resize buffers in place. Different handle: dispose, rebuild and
                // record the new handle.
                if (this.ctrl.Handle == currenthandle)
                {
                    this.swapchain.Resize();
                }
                else
                {
                    if (this.swapchain != null)
                    {
                        this.swapchain.Dispose();
                    }
                    this.swapchain = DX11SwapChain.FromHandle(this.context.Device, this.ctrl.Handle, SharpDX.DXGI.Format.R8G8B8A8_UNorm, new SharpDX.DXGI.SampleDescription(1, 0));
                    currenthandle = this.ctrl.Handle;
                }
                if (this.Resized != null)
                {
                    this.Resized(this, new EventArgs());
                }
            }
        }

        void ctrl_Resize(object sender, EventArgs e)
        {
            if (this.swapchain != null)
            {
                ResizeAndDispatch();
            }
        }
        
        public void Evaluate()
        {
            var tex = this.texturein.Value;

            if (tex != null)
            {
                // Target and state are pushed here and popped in reverse order below.
                this.context.RenderTargetStack.Push(this.swapchain);
                this.context.RenderStateStack.PushDefault();
                this.context.ClearShaderStages();
                // For a cube target only the face at Index is drawn, e.g. Index 2 draws the third
                // slice.
                if (tex is DX11CubeRenderTarget)
                {
                    tex = ((DX11CubeRenderTarget)tex).Slices[Index];
                }
                // Gray ignores Luma; otherwise Luma, default 1.0, is passed to the shading.
                if (this.gray.Value)
                {
                    this.device.Primitives.ApplyFullTriGray(this.context, tex);
                }
                else
                {
                    this.device.Primitives.ApplyFullTriLuma(this.context, tex,this.luma.Value);
                }
                this.device.Primitives.FullScreenTriangle.Draw(this.context);

                this.context.RenderStateStack.Pop();
                this.context.RenderTargetStack.Pop();
                this.context.CleanUpPS();
            }
            else
            {
                // Clearing keeps a stale frame from staying on screen.
                this.context.Context.ClearRenderTargetView(this.swapchain.RenderView, SharpDX.Color.Black);            
            }

            if (this.Presenting != null)
            {
                this.Presenting(this, new EventArgs());
            }


            // A sync interval of zero presents without waiting for vertical blank.
            this.swapchain.Present(0, SharpDX.DXGI.PresentFlags.None);

            if (this.Presented != null)
            {
                this.Presented(this, new EventArgs());
            }
        }

        public void Dispose()
        {
            this.flareControl.Dispose();
            this.swapchain.Dispose();
        }


        /// <summary>
        /// The returned instance is replaced when a resize sees a new handle.
        /// </summary>
        public DX11SwapChain SwapChain
        {
            get
            {
                return this.swapchain;
            }
        }

        public event EventHandler Resized;
        public event EventHandler Presenting;
        public event EventHandler Presented;
        public event EventHandler Resizing;
    }
}
