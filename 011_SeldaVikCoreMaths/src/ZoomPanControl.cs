/*
 * Keeps a pan offset and zoom level for a view of a given control size and derives two matrices
 * from them. Setting ControlSize, PanningValue or ZoomValue rebuilds RenderTransform, which maps a
 * point p to c + zoom * (p - c - pan) with c the control centre, and Transform, its inverse;
 * setting PanningValue to its current value skips the rebuild.
 */
using SharpDX;

namespace SeldaVik.Core.Maths
{
    public class ZoomPanControl
    {
        /// <summary>
        /// Until a setter runs, both matrices are identity, which matches zoom 1 and pan 0 for any
        /// size.
        /// </summary>
        public ZoomPanControl()
        {
            pan = Vector2.Zero;
            zoom = 1.0f;
            zoomfactor = 0.2f;
            transform = Matrix3x2.Identity;
            rendertransform = Matrix3x2.Identity;
        }

        public Vector2 ControlSize
        {
            set
            {
                controlsize = value;
                UpdateTransforms();
            }
            get
            {
                return controlsize;
            }
        }

        public Vector2 PanningValue
        {
            get
            {
                return pan;
            }
            set
            {
                if (pan != value)
                {
                    pan = value;
                    UpdateTransforms();
                }
            }
        }

        public float ZoomValue
        {
            set
            {
                zoom = value;
                UpdateTransforms();
            }
            get
            {
                return zoom;
            }
        }

        public float ZoomFactor
        {
            get { return zoomfactor; }
            set { zoomfactor = value; }
        }

        public void Reset()
        {
            ZoomValue = 1.0f;
            PanningValue = Vector2.Zero;
        }

        public Matrix3x2 Transform { get { return transform; } }

        public Matrix3x2 RenderTransform { get { return rendertransform; } }

        public void Pan(float dx, float dy, bool scaled = false)
        {
            if (scaled)
            {
                // Dividing by zoom turns a screen-space drag into pan units: at zoom 2, Pan(10, 0,
                // true) adds 5 to the pan, which shifts rendered points 10 units left.
                var s = 1.0f / ZoomValue;
                dx *= s;
                dy *= s;
            }
            PanningValue = PanningValue + new Vector2(dx, dy);
        }

        public void Zoom(int delta)
        {
            // Only the sign of the delta counts, so each call steps the zoom by exactly
            // zoomfactor; a step that would take the zoom to 0 or below is skipped.
            var next = ZoomValue + zoomfactor * System.Math.Sign(delta);
            if (next > 0.0f)
            {
                ZoomValue = next;
            }
        }

        public void Set(Vector2 pan, float zoom)
        {
            PanningValue = pan;
            ZoomValue = zoom;
        }

        public void SetAnchor(Vector2 point, float zoom)
        {
            // Setting the pan to point minus the control centre makes RenderTransform send point
            // to the centre at any zoom, since point - c - pan becomes zero.
            var center = GetAnchorLocation(point);
            PanningValue = center;
            ZoomValue = zoom;
        }

        public Vector2 GetAnchorLocation(Vector2 point)
        {
            var screencenter = new Vector2(controlsize.X * 0.5f, controlsize.Y * 0.5f);
            screencenter.X = point.X - screencenter.X;
            screencenter.Y = point.Y - screencenter.Y;
            return screencenter;
        }

        public Vector2 TransformPoint(Vector2 v)
        {
            return Matrix3x2.TransformPoint(transform, v);
        }

        public Vector2 PointOnRenderTransform(Vector2 v)
        {
            return Matrix3x2.TransformPoint(rendertransform, v);
        }

        void UpdateTransforms()
        {
            // Scaling about c + pan and then translating by -pan gives c + zoom * (p - c - pan);
            // e.g. size (800, 600), pan (100, 0), zoom 2: p = (550, 300) scales about (500, 300)
            // to (600, 300), then moves to (500, 300).
            var o = new Vector2(controlsize.X * 0.5f, controlsize.Y * 0.5f);
            o += pan;

            rendertransform = Matrix3x2.Scaling(zoom, zoom, o) * Matrix3x2.Translation(-pan);
            transform = Matrix3x2.Invert(rendertransform);
        }

        private Vector2 controlsize;
        private Vector2 pan;
        private float zoom;
        private float zoomfactor;
        private Matrix3x2 transform;
        private Matrix3x2 rendertransform;
    }

}
