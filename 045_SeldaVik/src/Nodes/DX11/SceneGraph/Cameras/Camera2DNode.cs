/*
 * Drives a 2D camera from mouse and keyboard input. When an OutputWindowCollector connects on the
 * state pin, a FocusedControlEventDispatcher is built over it, and its events feed a
 * ZoomPanControl: wheel ticks zoom, drags with the chosen button pan while edit mode is on, and
 * keys reset the view or toggle edit mode. SetCamera then builds the projection from the aspect
 * ratio and the view from the zoom and pan held in zoomPan.
 */
using System;
using System.Drawing;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.Input;
using SharpDX;
using Point = System.Drawing.Point;
using SeldaVik.Core.Maths;

namespace SeldaVik.Nodes.DX11.SceneGraph.Cameras
{ 
    #region auto generated node factory
    [SceneGraphNode(Name = "Camera2D", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.2dcameracontroller")]
    #endregion auto generated node factory

    public class Camera2DNode : AbstractCameraNode
    {
        private INodeParameter<float> aspectRatio;
        private OutputWindowCollector windowCollector;
        private FocusedControlEventDispatcher focusedControlEventDispatcher;
        private INodeParameter<bool> editmode;
        private INodeParameter<InputKey> resetKey;
        private INodeParameter<InputKey> editKey;

        protected override void Initialized()
        {
            // The settings object is created by its field initialiser, so it already exists when
            // it is registered here as node properties.
            Container.RegisterProperties(settings);
            aspectRatio = Container.CreateParameter("Aspect Ratio", 1.0f);
            editmode = Container.CreateParameter("Edit Mode", true);
            resetKey = Container.CreateParameter("Reset Key", InputKey.R);
            editKey = Container.CreateParameter("Edit Key", InputKey.E);
            // Registers the collector type with the state pin. StateConnected and
            // StateDisconnected act only on connections of this type.
            Container.StatePin.RegisterType<OutputWindowCollector>();
            Container.StatePin.StateConnected += StateConnected;
            Container.StatePin.StateDisconnected += StateDisconnected;
        }

        private void StateConnected(IEventPinInstance source)
        {
            // Only a collector connection builds a dispatcher; other state types are ignored. Each
            // connection creates a new dispatcher, and Detach later releases it.
            if (source.InnerType == typeof(OutputWindowCollector))
            {
                windowCollector = Container.StatePin.GetState<OutputWindowCollector>();
                focusedControlEventDispatcher = new FocusedControlEventDispatcher(windowCollector);
                focusedControlEventDispatcher.MouseDown += OnMouseDown;
                focusedControlEventDispatcher.MouseMove += OnMouseMove;
                focusedControlEventDispatcher.MouseUp += OnMouseUp;
                focusedControlEventDispatcher.MouseWheel += OnMouseWheel;
                focusedControlEventDispatcher.KeyDown += OnKeyDown;
            }
        }

        private void StateDisconnected(IEventPinInstance source)
        {
            if (source.InnerType == typeof(OutputWindowCollector))
            {
                Detach();
            }

        }

        /// <summary>
        /// Removes all five handlers before disposing the dispatcher, so no further input reaches
        /// this node after disconnection.
        /// </summary>
        private void Detach()
        {
            focusedControlEventDispatcher.MouseWheel -= OnMouseWheel;
            focusedControlEventDispatcher.MouseDown -= OnMouseDown;
            focusedControlEventDispatcher.MouseMove -= OnMouseMove;
            focusedControlEventDispatcher.MouseUp -= OnMouseUp;
            focusedControlEventDispatcher.KeyDown -= OnKeyDown;
            focusedControlEventDispatcher.Dispose();
            windowCollector = null;
        }

        class Camera2DSettings
        {
            public Camera2DSettings()
            {
                CameraSpeed = 1.0f;
                KeySpeed = 0.02f;
                ZoomSpeed = 0.95f;
                HideCursor = true;
                LeftButton = false;
                Freeze = true;
            }


            public float CameraSpeed { get; set; }
            public float KeySpeed { get; set; }
            public bool HideCursor { get; set; }
            
            public float ZoomSpeed { get; set; }
            public bool LeftButton { get; set; }

            public bool Freeze { get; set; }
        }

        Camera2DSettings settings = new Camera2DSettings();
        /// <summary>
        /// Holds the accumulated zoom and pan that SetCamera reads; the wheel, move and key
        /// handlers are what change it.
        /// </summary>
        ZoomPanControl zoomPan = new ZoomPanControl();

        void OnMouseWheel(object sender, MouseWheelStateEventArgs args)
        {
            // Only the sign of the wheel delta is used, so a fast scroll zooms by the same single
            // step as one notch, and a zero delta passes 0. ZoomFactor is re-read from settings on
            // each event, so a ZoomSpeed edit takes effect at the next wheel tick.
            int zoom = Math.Sign(args.Delta);
            zoomPan.ZoomFactor = settings.ZoomSpeed;
            zoomPan.Zoom(zoom);
        }

        bool isOn;
        Point lastCursor;
        public void OnMouseUp(object sender, MouseStateEventArgs args)
        {
            isOn = false;
            if (settings.HideCursor)
                System.Windows.Forms.Cursor.Current = null;
        }

        public void OnMouseDown(object sender, MouseStateEventArgs args)
        {
            lastCursor = System.Windows.Forms.Cursor.Position;
            isOn = true;
            if (settings.HideCursor)
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        public void OnMouseMove(object sender, MouseStateEventArgs args)
        {
            // Right button pans by default, left only when LeftButton is set; moves reported with
            // any other button are ignored.
            MouseButton button = settings.LeftButton ? MouseButton.Left : MouseButton.Right;
            if (!editmode.Value)
                return;
            if (!isOn || args.Button != button)
                return;
            Point p = System.Windows.Forms.Cursor.Position;
            if (p.X != lastCursor.X || p.Y != lastCursor.Y)
            {
                // dy is flipped so that moving the cursor up gives a positive value. Example: from
                // (100,100) to (120,90) on an 800x600 control with CameraSpeed 1 gives dx = 20/800
                // = 0.025 and dy = 10/600 ≈ 0.0167, a pan in fractions of the control size.
                float dx = p.X - lastCursor.X;
                float dy = (lastCursor.Y - p.Y);
                dx *= settings.CameraSpeed;
                dy *= settings.CameraSpeed;
                dx /= focusedControlEventDispatcher.FocusedControl.Size.Width;
                dy /= focusedControlEventDispatcher.FocusedControl.Size.Height;
                zoomPan.Pan(dx, dy, false);

                // With Freeze, the cursor is warped back to the press point, so every delta is
                // measured from the same anchor; otherwise the anchor moves with the cursor.
                if (settings.Freeze)
                {
                    System.Windows.Forms.Cursor.Position = lastCursor;
                }
                else
                {
                    lastCursor = p;
                }
            }
        }

        protected override void SetCamera()
        {
            camera.Near = 0.01f;
            camera.Far = 100.0f;
            // X is divided by the aspect ratio, e.g. 1.6 scales X by 0.625.
            camera.Projection = Matrix.Scaling(1.0f / aspectRatio.Value, 1.0f, 1.0f);
            // Uniform scale by ZoomValue about the origin, no rotation, then a translation by
            // PanningValue.
            Matrix view = SharpDX.Matrix.Transformation2D(new Vector2(), 0, new Vector2(zoomPan.ZoomValue, zoomPan.ZoomValue), new Vector2(), 0, zoomPan.PanningValue);
            camera.View = view;
        }
        public void OnKeyDown(object sender, KeyStateEventArgs args)
        {
            // The two checks are independent, so if both parameters name the same key, one press
            // resets and toggles edit mode.
            if (args.Key == resetKey.Value)
                zoomPan.Reset();
            if (args.Key == editKey.Value)
                editmode.Value = !editmode.Value;
        }
    }
}
