/*
 * Drives a 3D camera around an interest point using mouse buttons combined with the Z, O and P
 * keys held down. O with a drag changes pitch and yaw, P changes distance, Z with the right button
 * changes the field of view, and Z with the left button moves the interest point. Pitch, yaw and
 * field of view are kept in turns and multiplied by 2π when matrices are built, and distance is
 * stored as a cube root that is cubed on use. Input comes from a FocusedControlEventDispatcher
 * created when an OutputWindowCollector connects on the state pin, and the held buttons are
 * mirrored to the Left, Right and Mid parameters.
 */
using System;
using System.Drawing;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using SeldaVik.Core.Input;
using SeldaVik.Core.Graphics;
using SeldaVik.Runtime.Graph;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using Point = System.Drawing.Point;
using SeldaVik.Core.Maths;

namespace SeldaVik.Nodes.DX11.SceneGraph.Cameras
{ 
    #region auto generated node factory
    [SceneGraphNode(Name = "SoftImageCamera", Category="Controllers", SubCategory="Cameras", SystemName="flt.dx11.sg.softimagecamera")]
    #endregion auto generated node factory

    public class SoftImageCamera : AbstractCameraNode
    {
        private const float fpi = 3.1415927f;
        /// <summary>
        /// One full turn in radians; pitch, yaw and fov are multiplied by this to get angles.
        /// </summary>
        private const float f2pi = 6.2831855f;

        /// <summary>
        /// The field of view, also in turns, is kept inside [0.005, 0.495] so the projection never
        /// collapses or wraps.
        /// </summary>
        private const float minFov = 5e-3f;
        private const float maxFov = (0.5f - minFov);

        /// <summary>
        /// Dragging clamps pitch to ±0.25 turns (±90°), while yaw has no bound.
        /// </summary>
        private float pitch;
        private float yaw;
        private float fov;
        /// <summary>
        /// Cube root of the real eye distance, so equal drag steps change the real distance more at
        /// long range. Example: InitialDistance 10 is stored as about 2.154, which cubes back to
        /// about 10.
        /// </summary>
        private float distance;

        OutputWindowCollector windowCollector;
        FocusedControlEventDispatcher focusedControlEventDispatcher;
        INodeParameter<bool> editmode;
        INodeParameter<InputKey> editKey;
        INodeParameter<InputKey> resetKey;
        INodeParameter<bool> left;
        INodeParameter<bool> right;
        INodeParameter<bool> mid;

        protected override void Initialized()
        {
            Container.RegisterProperties(settings);
            editmode = Container.CreateParameter("Edit Mode", true);
            resetKey = Container.CreateParameter("Reset Key", InputKey.R);
            editKey = Container.CreateParameter("Edit Key", InputKey.E);
            // These three are overwritten with the tracked button states, so they report which
            // buttons are held.
            left = Container.CreateParameter("Left", true);
            right = Container.CreateParameter("Right", true);
            mid = Container.CreateParameter("Mid", true);
            Container.StatePin.RegisterType<OutputWindowCollector>();
            Container.StatePin.StateConnected += StateConnected;
            Container.StatePin.StateDisconnected += StateDisconnected;
            pitch = settings.InitialPitch;
            yaw = settings.InitialYaw;
            fov = settings.InitialFov;
            // Converts the initial distance into the cube-root form that SetCamera cubes back.
            distance = (float)Math.Pow(settings.InitialDistance, 0.333333f);
            interest = settings.InitialInterest;
        }

        private void StateConnected(IEventPinInstance source)
        {
            if (source.InnerType == typeof(OutputWindowCollector))
            {
                windowCollector = Container.StatePin.GetState<OutputWindowCollector>();
                focusedControlEventDispatcher = new FocusedControlEventDispatcher(windowCollector);
                focusedControlEventDispatcher.MouseDown += OnMouseDown;
                focusedControlEventDispatcher.MouseMove += OnMouseMove;
                focusedControlEventDispatcher.MouseUp += OnMouseUp;
                focusedControlEventDispatcher.KeyDown += OnKeyDown;
                focusedControlEventDispatcher.KeyUp += OnKeyUp;
            }
        }
        private void Detach()
        {
            // Returns when no collector was ever connected, which lets Dispose call Detach
            // directly.
            if (focusedControlEventDispatcher == null)
                return;
            focusedControlEventDispatcher.MouseDown -= OnMouseDown;
            focusedControlEventDispatcher.MouseMove -= OnMouseMove;
            focusedControlEventDispatcher.MouseUp -= OnMouseUp;
            focusedControlEventDispatcher.KeyDown -= OnKeyDown;
            focusedControlEventDispatcher.KeyUp -= OnKeyUp;
            focusedControlEventDispatcher.Dispose();
            windowCollector = null;
        }

        private void StateDisconnected(IEventPinInstance source)
        {
            if (source.InnerType == typeof(OutputWindowCollector))
            {
                Detach();
            }
        }


        /// <summary>
        /// Modifier flags, set in OnKeyDown and cleared in OnKeyUp; a drag changes nothing unless
        /// at least one is set.
        /// </summary>
        bool zDown, pDown, oDown;
        private void OnKeyUp(object sender, KeyStateEventArgs e)
        {
            if (e.Key == InputKey.Z)
                zDown = false;
            if (e.Key == InputKey.O)
                oDown = false;
            if (e.Key == InputKey.P)
                pDown = false;
        }

        SoftImageCameraSettings settings = new SoftImageCameraSettings();

        class SoftImageCameraSettings
        {
            public SoftImageCameraSettings()
            {
                InitialInterest = new Vector3(0.0f);
                InitialYaw = 0.0f;
                InitialPitch = 0.001f;
                InitialFov = 0.2f;
                InitialDistance = 10.0f;
                NearPlane = 0.01f;
                FarPlane = 100.0f;
            }
            
            public bool HideCursor { get; set; }

            public Vector3 InitialInterest { get; set; }
            public float InitialYaw { get; set; }
            public float InitialPitch { get; set; }
            public float InitialFov { get; set; }
            public float InitialDistance { get; set; }

            public float NearPlane { get; set; }
            public float FarPlane { get; set; }
        }

        private void OnMouseDown(object sender, MouseStateEventArgs e)
        {
            lastCursor = System.Windows.Forms.Cursor.Position;
            // With first set, the next move applies nothing and does not warp the cursor, so
            // changes start on the move after it, still measured from this press position.
            first = true;
            // Flags are ORed in, so pressing a second button keeps the first set; OnMouseUp clears
            // only the released button.
            leftOn = e.Button == MouseButton.Left || leftOn;
            rightOn = e.Button == MouseButton.Right || rightOn;
            middleOn = e.Button == MouseButton.Middle || middleOn;
            left.Value = leftOn;
            mid.Value = middleOn;
            right.Value = rightOn;
        }
        private void OnMouseUp(object sender, MouseStateEventArgs e)
        {
            leftOn = e.Button != MouseButton.Left && leftOn;
            rightOn = e.Button != MouseButton.Right && rightOn;
            middleOn = e.Button != MouseButton.Middle && middleOn;
            left.Value = leftOn;
            mid.Value = middleOn;
            right.Value = rightOn;

        }

        void OnKeyDown(object sender, KeyStateEventArgs e)
        {
            if (e.Key == resetKey.Value)
            {
                // Restores all five values from the settings, with distance again converted to its
                // cube root, and sets first so the next drag starts cleanly.
                pitch = settings.InitialPitch;
                yaw = settings.InitialYaw;
                fov = settings.InitialFov;
                distance = (float)Math.Pow(settings.InitialDistance, 0.333333f);
                interest = settings.InitialInterest;
                first = true;
            }
            if (e.Key == editKey.Value)
                editmode.Value = !editmode.Value;
            if (e.Key == InputKey.Z)
                zDown = true;
            if (e.Key == InputKey.O)
                oDown = true;
            if (e.Key == InputKey.P)
                pDown = true;
        }
        Point lastCursor;

        bool first = true;
        private bool leftOn;
        private bool rightOn;
        private bool middleOn;

        void OnMouseMove(object sender, MouseStateEventArgs e)
        {
            // Refreshed on every move, even when edit mode is off.
            left.Value = leftOn;
            mid.Value = middleOn;
            right.Value = rightOn;
            if (editmode.Value)
            {
                if (leftOn || rightOn || middleOn)
                {
                    // Held buttons alone do nothing; Z, O or P must also be down.
                    if (!zDown && !pDown && !oDown)
                        return;
                    Point p = System.Windows.Forms.Cursor.Position;
                    if (p.X != lastCursor.X || p.Y != lastCursor.Y)
                    {
                        float dx = p.X - lastCursor.X;
                        float dy = (lastCursor.Y - p.Y);
                        dx /= focusedControlEventDispatcher.FocusedControl.Size.Width;
                        dy /= focusedControlEventDispatcher.FocusedControl.Size.Height;
                        if (!first)
                        {
                            // Z with the right button: dragging up narrows the field of view,
                            // clamped to [minFov, maxFov]. Example: fov 0.2 and dy 0.05 give 0.15
                            // turns, about 54°.
                            if (zDown && rightOn)
                            {
                                fov -= dy;
                                fov = fov > maxFov ? maxFov : fov;
                                fov = fov < minFov ? minFov : fov;
                            }
                            // O with the left or right button: vertical drag changes pitch,
                            // clamped to ±0.25 turns.
                            if (oDown)
                            {
                                if (rightOn || leftOn)
                                {
                                    pitch += dy;
                                    pitch = pitch > 0.25f ? 0.25f : pitch;
                                    pitch = pitch < -0.25f ? -0.25f : pitch;
                                }

                            }
                            // O with the left or middle button: horizontal drag turns yaw, so the
                            // left button changes pitch and yaw together.
                            if (oDown)
                            {
                                if (leftOn || middleOn)
                                    yaw += dx;
                            }

                            if (pDown)
                            {
                                // Later checks override earlier ones: right's 10/3 beats middle's
                                // 2, which beats the 2/3 used with the left button alone. Example:
                                // dy 0.03 with right held adds 0.1 to the cube-root distance.
                                if (leftOn || middleOn || rightOn)
                                {
                                    float z = (2.0f / 3.0f);
                                    if (middleOn)
                                        z = 2.0f;
                                    if (rightOn)
                                        z = (10.0f / 3.0f);
                                    distance += dy * z;
                                }
                            }
                            if (zDown && leftOn)
                            {
                                Vector3 x = new Vector3(dx, dy, 0.0f);

                                // Scaling by the cubed, real distance makes the interest point
                                // move faster when the camera is far away. The offset is then
                                // rotated by the current yaw and pitch into the camera's
                                // orientation.
                                float z = distance * distance * distance;

                                x *= z;

                                x = Vector3.TransformCoordinate(x, Matrix.RotationYawPitchRoll(yaw * f2pi, pitch * f2pi, 0.0f));

                                interest += x;
                            }
                            // Warps back to the anchor so later moves keep measuring from the
                            // press position.
                            System.Windows.Forms.Cursor.Position = lastCursor;
                        }
                    }
                    first = false;

                }
            }
        }

        protected override void SetCamera()
        {
            camera.Near = settings.NearPlane;
            camera.Far = settings.FarPlane;
            // fov is converted from turns to radians, e.g. 0.2 turns is about 72°. The aspect
            // ratio is fixed at 1.
            camera.Projection = Matrix.PerspectiveFovLH(f2pi * fov, 1.0f, camera.Near, camera.Far);

            float z = distance * distance * distance;

            Matrix r = Matrix.RotationYawPitchRoll(yaw * f2pi, pitch * f2pi, 0.0f);
            Matrix t = Matrix.Translation(interest);
            Matrix rt = Matrix.Transpose(r);
            Matrix tt = Matrix.Translation(0.0f, 0.0f, z);

            // Row-vector order: translate by interest, apply the inverse rotation (a pure
            // rotation's transpose is its inverse), then move along Z by the cubed distance.
            // Example: stored distance 2.154 gives z ≈ 10.
            camera.View = t * rt * tt;
        }

        Vector3 interest = Vector3.Zero;

        public override void Dispose()
        {
            // Detach returns on its own when nothing was connected.
            Detach();
        }
    }
}
