/*
 * Drives an orbiting 3D camera. Once an OutputWindowCollector connects on the state pin, drags on
 * the focused control change an OrbitCamera's target, pitch, yaw, roll and distance while edit
 * mode is on, and keys reset it or toggle edit mode. The context's frame begin and end events,
 * together with SetCamera, record whether the camera was evaluated in the previous frame, and
 * drags are dropped if it was not. SetCamera takes near, far and projection from a
 * PerspectiveProjection exposed as node properties, and the view from the OrbitCamera.
 */
using System;
using System.Drawing;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core.Input;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using Point = System.Drawing.Point;
using SeldaVik.Core.Maths;

namespace SeldaVik.Nodes.DX11.SceneGraph.Cameras
{ 
    #region auto generated node factory
    [SceneGraphNode(Name = "OrbitCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.orbitcamera")]
    #endregion auto generated node factory

    public class OrbitCameraNode : AbstractCameraNode
    {
        /// <summary>
        /// Holds all orbit state; the reset key replaces it with a new default instance.
        /// </summary>
        OrbitCamera view = new OrbitCamera();

        OutputWindowCollector windowCollector;
        FocusedControlEventDispatcher focusedControlEventDispatcher;
        INodeParameter<bool> editmode;
        INodeParameter<InputKey> resetKey;
        INodeParameter<InputKey> editKey;

        /// <summary>
        /// didRunThisFrame is cleared at frame begin and set in SetCamera, and at frame end it is
        /// copied here. This needs the order begin, SetCamera, end. If SetCamera was not called
        /// during a frame, OnMouseMove ignores all moves during the next one.
        /// </summary>
        private bool didRunLastFrame;

        private bool didRunThisFrame;

        protected override void Initialized()
        {
            // These subscriptions keep didRunLastFrame current; without them it stays false and
            // every drag is ignored.
            Container.Context.OnBeginFrame += Context_OnBeginFrame;
            Container.Context.OnEndFrame += Context_OnEndFrame;
            Container.RegisterProperties(settings);
            // The projection's near, far and field settings become editable node properties, next
            // to the controller settings.
            Container.RegisterProperties(projection);
            editmode = Container.CreateParameter("Edit Mode", true);
            resetKey = Container.CreateParameter("Reset Key", InputKey.R);
            editKey = Container.CreateParameter("Edit Key", InputKey.E);
            Container.StatePin.RegisterType<OutputWindowCollector>();
            Container.StatePin.StateConnected += StateConnected;
            Container.StatePin.StateDisconnected += StateDisconnected;
        }

        void Context_OnEndFrame(object sender, EventArgs e)
        {
            didRunLastFrame = didRunThisFrame;
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            didRunThisFrame = false;
        }

        class OrbitCameraSettings
        {
            public OrbitCameraSettings()
            {
                RotationSpeed = 0.3f;
                CameraSpeed = 1.0f;
                KeySpeed = 0.02f;
                SpaceSpeed = 0.001f;
                SpaceRSpeed = 0.001f;
                HideCursor = true;
            }

            public bool HideCursor { get; set; }
   
            public float CameraSpeed { get; set; }
            public float RotationSpeed { get; set; }
            public float KeySpeed { get; set; }
            public float SpaceSpeed { get; set; }
            public float SpaceRSpeed { get; set; }
        }

        OrbitCameraSettings settings = new OrbitCameraSettings();
        PerspectiveProjection projection = new PerspectiveProjection();

        private void StateConnected(IEventPinInstance source)
        {
            // Attaches down, move, up and key-down handlers; this camera has no wheel handler.
            if (source.InnerType == typeof(OutputWindowCollector))
            {
                windowCollector = Container.StatePin.GetState<OutputWindowCollector>();
                focusedControlEventDispatcher = new FocusedControlEventDispatcher(windowCollector);
                focusedControlEventDispatcher.MouseDown += OnMouseDown;
                focusedControlEventDispatcher.MouseMove += OnMouseMove;
                focusedControlEventDispatcher.MouseUp += OnMouseUp;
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
        /// Unsubscribes the same four handlers that StateConnected added, then disposes the
        /// dispatcher.
        /// </summary>
        private void Detach()
        {
            focusedControlEventDispatcher.MouseDown -= OnMouseDown;
            focusedControlEventDispatcher.MouseMove -= OnMouseMove;
            focusedControlEventDispatcher.MouseUp -= OnMouseUp;
            focusedControlEventDispatcher.KeyDown -= OnKeyDown;
            focusedControlEventDispatcher.Dispose();
            windowCollector = null;
        }

        void OnKeyDown(object sender, KeyStateEventArgs e)
        {
            // Reset drops every accumulated change by swapping in a fresh OrbitCamera.
            if (e.Key == resetKey.Value)
                view = new OrbitCamera();
            if (e.Key == editKey.Value)
                editmode.Value = !editmode.Value;
        }
        
        bool isOn;
        Point lastCursor;

        private void OnMouseUp(object sender, MouseStateEventArgs e)
        {
            isOn = false;
        }
        
        /// <summary>
        /// Deltas are fractions of the focused control's size. Example on a 1000x500 control: a 50
        /// px drag right gives dx = 0.05, and with the left button and RotationSpeed 0.3 yaw grows
        /// by 0.015.
        /// </summary>
        void OnMouseMove(object sender, MouseStateEventArgs e)
        {
            if (editmode.Value)
            {
                if (!isOn)
                    return;
                if (!didRunLastFrame)
                    return;
                Point p = System.Windows.Forms.Cursor.Position;
                if (p.X != lastCursor.X || p.Y != lastCursor.Y)
                {
                    float dx = p.X - lastCursor.X;
                    float dy = (lastCursor.Y - p.Y);
                    dx /= focusedControlEventDispatcher.FocusedControl.Size.Width;
                    dy /= focusedControlEventDispatcher.FocusedControl.Size.Height;
                    // Middle button moves the target in X and Y, scaled by CameraSpeed. Each
                    // button is tested separately, but e.Button can match only one.
                    if (e.Button == MouseButton.Middle)
                        view.UpdateTarget(new Vector3(dx * settings.CameraSpeed, dy * settings.CameraSpeed, 0.0f));
                    if (e.Button == MouseButton.Left)
                    {
                        float azimuth = dx * settings.RotationSpeed;
                        float elevation = dy * settings.RotationSpeed;

                        view.Pitch += elevation;
                        view.Yaw += azimuth;
                    }
                    // Right button: horizontal motion rolls at RotationSpeed, and vertical motion
                    // changes distance at twice CameraSpeed, e.g. dy 0.1 with CameraSpeed 1 adds
                    // 0.2.
                    if (e.Button == MouseButton.Right)
                    {
                        float elevation = dy * settings.CameraSpeed * 2;
                        float azimuth = dx * settings.RotationSpeed;

                        view.Roll += azimuth;
                        view.Distance += elevation;

                    }
                    // Warps back to the press point so each delta is measured from one anchor. A
                    // move reported at the anchor itself applies nothing, because the position
                    // check above fails.
                    System.Windows.Forms.Cursor.Position = lastCursor;
                }
            }
        }

        void OnMouseDown(object sender, MouseStateEventArgs e)
        {
            lastCursor = System.Windows.Forms.Cursor.Position;
            isOn = true;
        }

        void UpdateSpaceMouse()
        {
        }

        protected override void SetCamera()
        {
            // Must come before any return in this method, or the frame tracking would treat the
            // camera as not evaluated.
            didRunThisFrame = true;
            camera.Near = projection.NearPlane;
            camera.Far = projection.FarPlane;
            camera.Projection = projection.Projection;
       
            // Both branches set the same view; only the edit branch calls UpdateSpaceMouse first.
            if (editmode.Value)
            {
                UpdateSpaceMouse();
                camera.View = view.Transform;
                return;
            }
            else
                camera.View = view.Transform;
        }

        public override void Dispose()
        {
            // The dispatcher exists only after StateConnected has run, so Detach is skipped when
            // no collector was ever connected.
            if (focusedControlEventDispatcher != null)
                Detach();
        }
    }
}
