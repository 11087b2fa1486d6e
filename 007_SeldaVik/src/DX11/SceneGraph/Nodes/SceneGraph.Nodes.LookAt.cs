/*
 * Two settings classes hold camera vectors and turn them into a view matrix on demand.
 * LookAtAxisSettings aims at a point built from Target, Position, AxisLock and Offset, while
 * LookToSettings aims along a direction vector. Neither caches its matrix: each read of View
 * rebuilds it from the current fields.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using SeldaVik.API;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    public class LookAtAxisSettings
    {
        private Vector3 position;
        private Vector3 target;
        private Vector3 up;
        private Vector3 axisLock;
        private Vector3 offset;

        public LookAtAxisSettings()
        {
            this.Position = new Vector3(0, 0, -2);
            this.Target = Vector3.Zero;
            this.Up = Vector3.UnitY;
            // Offset is not set here, so it starts as the zero vector, the default for a struct
            // field.
            this.AxisLock = Vector3.Zero;
        }
        public Vector3 Position { get => position; set => position = value; }
        public Vector3 Target { get => target; set => target = value; }
        public Vector3 Up { get => up; set => up = value; }
        public Vector3 AxisLock { get => axisLock; set => axisLock = value; }
        public Vector3 Offset { get => offset; set => offset = value; }

        [Ignore]
        public Matrix View
        {
            get
            {
                // The aim point is recomputed on every read, so a change to any of the four
                // vectors shows up on the next View access.
                var t = MathUtils.Lerp(Target, Position, AxisLock) + Offset;
                return Matrix.LookAtLH(this.Position, t, this.Up);

            }
        }
    }

    public class LookToSettings
    {
        private Vector3 position;
        private Vector3 direction;
        private Vector3 up;
        

        public LookToSettings()
        {
            this.Position = new Vector3(0, 0, -2);
            // With Position (0,0,-2), a +Z direction points from the camera toward the origin.
            this.Direction = Vector3.UnitZ;
            this.Up = Vector3.UnitY;
        }
        public Vector3 Position { get => position; set => position = value; }
        public Vector3 Direction { get => direction; set => direction = value; }
        public Vector3 Up { get => up; set => up = value; }

        [Ignore]
        public Matrix View
        {
            get
            {
                return MathUtils.LookToLH(this.Position, this.Direction, this.Up);

            }
        }
    }

}
