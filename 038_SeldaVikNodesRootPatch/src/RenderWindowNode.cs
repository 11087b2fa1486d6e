/*
 * Owns one desktop output window and draws an incoming Direct3D 11 texture into it each frame.
 * AssignContainer must run first: it creates the pins and parameters, gets the render window from
 * the factory, binds form properties to the container and hands the form to the output window
 * collector. Evaluate then queues a blit on the device's command encoder, and Present later shows
 * the result, raising Presenting and Presented around it. Icon changes wait until the end of the
 * frame.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Input;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct2D1;
using System;
using System.Threading.Tasks;


namespace SeldaVik.Nodes.RootPatch {
    [RootPatchNode(Name = "Window", Category = "Outputs", SubCategory = "DX11",Author ="nodeauthor", AlwaysRun = true, SystemName ="flt.root.dx11.window" , Header = "OutputWindow", Help = "Creates a new output Window for a DirectX11 Texture")]
    public class RenderWindowNode : IRootNodeInstance, IFlareControlState, ISwapChainControlState, IPresentable {
        /// <summary>
        /// Raised just before the render window presents, then Presented just after; if Present
        /// throws, Presented is not raised.
        /// </summary>
        public event EventHandler Presenting;

        public event EventHandler Presented;
		
        readonly OutputWindowCollector windowCollector;
        readonly IRenderWindowFactory renderWindowFactory;
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly Direct2DRenderContext d2dContext;

        RenderWindow renderWindow;

        FlareControl flareControl;

        global::System.Windows.Forms.FormWindowState oldstate;

		/// <summary>
		/// Reads the container and render window, so this property and the three below only work
		/// after AssignContainer has run.
		/// </summary>
		public string Name => container.Title.Value;
		public IntPtr ControlHandle => renderWindow.RenderForm.Handle;
		public FlareControl AttachedControl => flareControl;
		public FrameBufferView FrameBuffer => renderWindow.FrameBufferView;
		public Bitmap1 RenderBitmap => renderWindow.RenderBitmap;

        public RenderWindowNode(Direct2DRenderContext d2dContext, Direct3D11GraphicsDevice graphicsDevice, IRenderWindowFactory renderWindowFactory, OutputWindowCollector windowCollector) {
            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;
            this.renderWindowFactory = renderWindowFactory;
            this.windowCollector = windowCollector;
        }
        IDataSink<Texture2dReadView> texturein;
        IRootNodeContainer container;
        IEventSourcePin<ISwapChainControlState> controlpin;
        IEventSourcePin<IFlareControlState> windowspin;
        public void AssignContainer(IRootNodeContainer container) {
            this.container = container;
            // The node passes itself as the state of both event pins, so downstream nodes reach
            // this instance through its swap chain and control interfaces.
            controlpin = container.CreateEventSource<ISwapChainControlState>("Control");
            windowspin = container.CreateEventSource<IFlareControlState>("Window");

            controlpin.SetState(this);
            windowspin.SetState(this);
            texturein = container.CreateDataSink<Texture2dReadView>("Texture");
            // The title is passed as a delegate rather than a string, so the window keeps
            // following later changes to the container title.
            renderWindow = renderWindowFactory.CreateRenderWidow(new DelegateNamed(() => this.container.Title.Value),new RenderWindowCreationOptions() {
                CompositionMode = 0,
                EnableDirect2d = true,
                EnableDirect3dRendering = true,
                PreferFlipSequential = false
            });
            var form = renderWindow.RenderForm;
            // When the window reports IgnorePosition, no title, border, bounds, show or icon
            // parameters are created; borders, show and iconPath then stay null, and the handlers
            // below check the same flag before using them.
            if (!renderWindow.IgnorePosition) {
                form.Text = "SeldaVik";
                form.Icon = global::System.Drawing.Icon.ExtractAssociatedIcon(global::System.Windows.Forms.Application.ExecutablePath);
                form.ShowIcon = false;
                container.RegisterProperty(form, () => form.Text, "Title");
                container.RegisterProperty(form, () => form.TopMost, "Top Most");
                borders = container.CreateParameter("Borders", true);
                borders.ValueChanged += borders_ValueChanged;
                container.RegisterProperty(renderWindow, () => renderWindow.FlipSequential, "Flip Sequential");

            }
            oldstate = form.WindowState;

            preserveAspect = container.CreateParameter("Preserve Aspect", true);
            blackout = container.CreateDataSink<bool>("Blackout", false);
            luma = container.CreateDataSink<float>("Brightness", 1);

            if (!renderWindow.IgnorePosition) {
                container.RegisterProperty(renderWindow, () => renderWindow.Bounds, "Bounds");

                // A press-behaviour button: each press calls form.Show, which also brings back a
                // window the user has closed or hidden.
                show = container.CreateParameter("Show", false).SetBoolBehaviour(BoolBehaviour.Press);
                show.ValueChanged += (s, e) => form.Show();
                container.RegisterProperty(form, () => form.ShowInTaskbar, "Show In Task bar");
                container.RegisterProperty(form, () => form.ShowIcon, "Show Icon");

                iconPath = container.CreateParameter("Icon", "").SetStringType(StringType.File);
                iconPath.ValueChanged += IconPath_ValueChanged;
            }
            vsync = container.CreateParameter("Vertical Sync", false);

            // AttachedControl returns this field, so it must be set before the collector is given
            // the control.
            flareControl = new FlareControl(form);

            windowCollector.AttachOutputWindow(AttachedControl);

            // Outside the embedded player the window is shown at once so it can be placed while editing; in
            // the player it stays hidden until Show is pressed or the render loop shows it.
            if (container.Context.AppMode != AppMode.Embedded)
                if (!form.Visible)
                    form.Show();
        }

        private void IconPath_ValueChanged(object sender, EventArgs e) {
            // Only queues the load; UpdateIcon runs when the context processes its end-of-frame
            // actions.
            container.Context.RegisterEndFrameAction(UpdateIcon);
        }

        void UpdateIcon() {
            if (!renderWindow.IgnorePosition) {
                var form = renderWindow.RenderForm;
                // Loads the path as an icon file first; if that throws, takes the icon associated
                // with the file; if that also throws, falls back to the running application's
                // icon.
                try {
                    var ic = new global::System.Drawing.Icon(iconPath.Value);
                    form.Icon = ic;
                } catch {
                    try {
                        form.Icon = global::System.Drawing.Icon.ExtractAssociatedIcon(iconPath.Value);
                    } catch {
                        form.Icon = global::System.Drawing.Icon.ExtractAssociatedIcon(global::System.Windows.Forms.Application.ExecutablePath);
                    }
                }
            }
        }

        private void borders_ValueChanged(object sender, EventArgs e) {
            if (!renderWindow.IgnorePosition) {
                var form = renderWindow.RenderForm;
                if (borders.Value)
                    form.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.Sizable;
                else
                    form.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.None;
                // Changing the border style changes the client area, so the render window is
                // resized to match it.
                renderWindow.Resize();
            }
        }

		IDataSink<bool> blackout;

		INodeParameter<bool> borders;
        INodeParameter<bool> vsync;
        INodeParameter<bool> preserveAspect;

        IDataSink<float> luma;
        INodeParameter<bool> show;

        INodeParameter<string> iconPath;

        public void Evaluate() {
            // While the window is hidden nothing is queued, so no blit happens for that frame.
            if (!renderWindow.RenderForm.Visible)
                return;

            // The texture and options are read now and captured by the delegate, so the render
            // command uses this frame's values even if the pins change before it runs.
            var textureView = texturein.Value;
            var drawOptions = new OutputDrawOptions() {
                Blackout = blackout.Value,
                ClearColor = Color4.Black,
                ClearIfNullTexture = true,
                Luminance = luma.Value,
                PreserveAspectRatio = preserveAspect.Value
            };
            // The draw itself runs later, when the command encoder executes its queued commands,
            // not during Evaluate.
            graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("Blit - Window", ctx => {
                    renderWindow.Output.DrawTexture(ctx, textureView, null, ref drawOptions);
                }
            );
        }
		
        public void Dispose() {
            try {
                // Any exception from disposing the window is swallowed, so tearing down the node
                // never throws.
                SeldaVik.Core.Utilities.SafeDispose(ref renderWindow);
            } catch {

            }
        }

        public void Present() {
            Presenting?.Invoke(this, EventArgs.Empty);
            // The Vertical Sync parameter is read on every present, so toggling it takes effect on
            // the next frame.
            if (vsync.Value)
                renderWindow.Present(true);
            else
                renderWindow.Present(false);

            Presented?.Invoke(this, EventArgs.Empty);
        }
    }
}
