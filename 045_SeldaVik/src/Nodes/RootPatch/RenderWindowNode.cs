/*
 * Shows a Windows Forms window and each evaluation draws the texture connected to its Texture pin
 * into a DX11 swap chain bound to that window. AssignContainer must run first: it creates the
 * pins, the form, the parameters and the swap chain. Parameter change handlers move, resize,
 * restyle or reorder the window, and most of them then ask the swap chain to resize. Evaluate
 * applies the stored window geometry on its first call, then draws the texture through a
 * full-screen triangle with a luma value, or clears to black, and presents. The form itself is
 * offered to other nodes as window control state through the Control pin.
 */
using System;
using System.Windows.Forms;
using FeralTic.DX11;
using SeldaVik.Core.States;
using SeldaVik.Core.Windows;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.API;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "WindowDX11", Category = "Outputs", Unique = false, AlwaysRun = true, SystemName = "flt.root.dx11.window")]
    public class RenderWindowNode : IRootNodeInstance, IWindowControlState
    {

        #region Fields
        /// <summary>
        /// Device and context are supplied through the constructor and used by Evaluate for
        /// drawing, clearing and presenting.
        /// </summary>
        readonly RenderDevice device;
        readonly FeralTic.DX11.RenderContext context;
        GenericDataSinkPin<IDxTexture2D> texturein;

        /// <summary>
        /// Published with this node as its state, so consumers of the Control pin reach the form
        /// through the IWindowControlState members.
        /// </summary>
        IEventSourcePin<IWindowControlState> controlpin;

        INodeParameter<string> key;
        INodeParameter<bool> topmost;
        INodeParameter<bool> borders;
        INodeParameter<bool> fullscreen;
        INodeParameter<bool> vsync;
        INodeParameter<bool> blackout;
        INodeParameter<bool> redo;
        INodeParameter<float> luma;

        Form frm;
        DX11SwapChain swapchain;
        TouchManager touch;
        /// <summary>
        /// Captured once, right after the form is created.
        /// </summary>
        FormWindowState oldstate;


        #endregion

        public RenderWindowNode(RenderDevice device, FeralTic.DX11.RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        /// <summary>
        /// Set back to false after the first Evaluate, so the stored x, y, w and h values are
        /// pushed onto the form once at startup as well as on each later change.
        /// </summary>
        private bool first = true;

        #region Graph Interfacing
        public void AssignContainer(IRootNodeContainer container)
        {
            this.controlpin = container.PinFactory.CreateEventSource<IWindowControlState>("Control");
            // The node passes itself rather than the form, so consumers go through HasControl and
            // Control.
            this.controlpin.SetState(this);

            this.texturein = container.PinFactory.CreateDataSink<IDxTexture2D>("Texture");

            //Create form
            frm = new Form();
            frm.Text = "SeldaVik";
            frm.ResizeEnd += new EventHandler(frm_ResizeEnd);
            frm.SizeChanged += new EventHandler(frm_SizeChanged);
            frm.BackColor = System.Drawing.Color.Black;
            frm.ShowIcon = false;

            touch = new TouchManager(frm);
            oldstate = frm.WindowState;


            //Parameters
            this.key = container.CreateParameter("Key", "window");
            this.topmost = container.CreateParameter("Top Most", false);
            this.topmost.ValueChanged += new EventHandler(topmost_ValueChanged);

            this.borders = container.CreateParameter("Borders", true);
            this.borders.ValueChanged += new EventHandler(borders_ValueChanged);

            // Redo is a bang, and its only effect is to ask the swap chain to resize.
            this.redo = container.CreateParameter("Redo", false).SetBoolBehaviour(eBoolType.Bang);
            this.redo.ValueChanged += new EventHandler(redo_ValueChanged);

            this.blackout = container.CreateParameter("Blackout", false);
            this.luma = container.CreateParameter("Luma", 1f);

            this.x = container.CreateParameter("x", 0);
            this.y = container.CreateParameter("y", 0);
            this.w = container.CreateParameter("w", 400);
            this.h = container.CreateParameter("h", 300);

            // All four geometry parameters share one handler, so changing any one of them
            // reapplies all four values to the form.
            x.ValueChanged += new EventHandler(x_ValueChanged);
            y.ValueChanged += new EventHandler(x_ValueChanged);
            w.ValueChanged += new EventHandler(x_ValueChanged);
            h.ValueChanged += new EventHandler(x_ValueChanged);


            this.fullscreen = container.CreateParameter("Full Screen", false);
            this.fullscreen.ValueChanged += new EventHandler(fullscreen_ValueChanged);
            this.vsync = container.CreateParameter("VSync", false);


            // The swap chain is tied to the native handle of the form, so the form must exist
            // before this call and outlive the swap chain.
            swapchain = DX11SwapChain.FromHandle(device, frm.Handle);

            // In Renderer mode the form is created but not shown here.
            if (container.Context.AppMode != eAppMode.Renderer)
            {
                frm.Show();
            }
        }

        public string Key 
        { 
            get 
            { 
                return this.key.Value; 
            } 
        }

        #endregion

        #region Parameters

        private void x_ValueChanged(object sender, EventArgs e)
        {
            this.frm.Top = y.Value;
            this.frm.Left = x.Value;
            this.frm.Width = w.Value;
            this.frm.Height = h.Value;
            // The form size has just changed, so the swap chain is asked to resize to follow it.
            if (this.swapchain != null) this.swapchain.Resize();
        }

        private void frm_SizeChanged(object sender, EventArgs e)
        {
            if (this.swapchain != null) this.swapchain.Resize();
        }

        private void redo_ValueChanged(object sender, EventArgs e)
        {
            if (this.swapchain != null) this.swapchain.Resize();
        }

        INodeParameter<int> x;
        INodeParameter<int> y;
        INodeParameter<int> w;
        INodeParameter<int> h;

        /// <summary>
        /// Window size saved on entering full screen and restored on leaving it.
        /// </summary>
        int oldresx;
        int oldresy;

        void fullscreen_ValueChanged(object sender, EventArgs e)
        {


            // Example: a 400 by 300 window on a 1920 by 1080 screen stores 400 and 300, grows to
            // 1920 by 1080, and shrinks back to 400 by 300 when the flag is cleared.
            if (fullscreen.Value)
            {
                //getting resolution
                oldresx = frm.Width;
                oldresy = frm.Height;
                // The screen holding the form is used, so full screen fills the monitor the window
                // is on.
                Screen s = Screen.FromControl(this.frm);
                frm.Width = s.Bounds.Width;
                frm.Height = s.Bounds.Height;
                swapchain.Resize();
            }

            if (!fullscreen.Value)
            {
                frm.Width = oldresx;
                frm.Height = oldresy;
                swapchain.Resize();
            }

        }

        void borders_ValueChanged(object sender, EventArgs e)
        {
            if (borders.Value)
            {
                frm.FormBorderStyle = FormBorderStyle.Sizable;
            }
            else
            {
                frm.FormBorderStyle = FormBorderStyle.None;
            }

            // Changing the border style changes the client area, so the swap chain is resized
            // afterwards.
            swapchain.Resize();

        }

        #endregion

        #region Evaluation
        public void Evaluate()
        {
            if(first)
            {
                frm.Top = y.Value;
                frm.Left = x.Value;
                frm.Width = w.Value;
                frm.Height = h.Value;

                if (swapchain != null)
                {
                    swapchain.Resize();
                }

                first = false;
            }



            var tex = this.texturein.Value;

            // A missing texture and an active Blackout both lead to the black clear below.
            if (tex != null && !this.blackout.Value)
            {
                // The swap chain and a fresh render state are pushed before drawing and popped in
                // reverse order afterwards, so whatever was bound on the context before is
                // restored.
                context.RenderTargetStack.Push(swapchain);
                context.RenderStateStack.Push(new RenderState());
                context.ClearPipelineStages();

                device.Primitives.ApplyFullTriLuma(context, tex, luma.Value);

                device.Primitives.FullScreenTriangle.Draw(context);

                context.RenderStateStack.Pop();
                context.RenderTargetStack.Pop();

                // Runs after both pops, once the draw has completed.
                context.CleanUpPS();
            }
            else
            { 
                context.Context.ClearRenderTargetView(swapchain.RenderView, Color4.Black);
            }

            // The first argument to Present is the DXGI sync interval: 1 waits for one vertical
            // blank, 0 presents at once.
            if (this.vsync.Value)
            {
                swapchain.Present(1, PresentFlags.None);
            }
            else
            {
                swapchain.Present(0, PresentFlags.None);
            }
        }
        #endregion

        #region Frame Events

        void topmost_ValueChanged(object sender, EventArgs e)
        {
            frm.TopMost = this.topmost.Value;
        }

        void frm_ResizeEnd(object sender, EventArgs e)
        {
            this.swapchain.Resize();
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// The swap chain is disposed before the form whose handle it uses, and any exception
        /// during either step is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (swapchain != null)
                {
                    swapchain.Dispose();
                }
                frm.Dispose();
            }
            catch
            {
            }
        }
        #endregion

        #region IWindowControlState Implementation
         /// <summary>
         /// Always true, since this node creates and owns its form.
         /// </summary>
         public bool HasControl
        {
            get { return true; }
        }

        public Control Control
        {
            get { return frm; }
        }
 
        public event ControlEventDelegate ControlAssigned;
        public event ControlEventDelegate ControlUnassigned;

        #endregion
    }
}
