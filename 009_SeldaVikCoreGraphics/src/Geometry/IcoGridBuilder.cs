using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// ResolutionY rows of ResolutionX vertices over Size, centred on the origin, the odd rows
    /// shifted right by half a column; the rows are then placed in PlaneAxis. Each pair of rows
    /// is joined by 2 * (ResolutionX - 1) triangles. The normal and the UVs are those of Grid;
    /// the triangles are wound so that their right-hand normal is that normal.
    /// </summary>
    public class IcoGridBuilder : IGeometryBuilder<IcoGrid>
    {
        public PrimitiveInfo GetPrimitiveInfo(IcoGrid descriptor)
        {
            int resX = descriptor.ResolutionX;
            int resY = descriptor.ResolutionY;
            float halfX = descriptor.Size.X * 0.5f;
            float halfY = descriptor.Size.Y * 0.5f;
            var a = descriptor.PlaneAxis.RemapFromXY(-halfX, -halfY);
            var b = descriptor.PlaneAxis.RemapFromXY(halfX + halfX / (resX - 1), halfY);
            return new PrimitiveInfo(resX * resY, (resX - 1) * (resY - 1) * 6, new BoundingBox(Vector3.Min(a, b), Vector3.Max(a, b)));
        }

        public void Construct(IcoGrid descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int resX = descriptor.ResolutionX;
            int resY = descriptor.ResolutionY;
            PlaneAxis axis = descriptor.PlaneAxis;
            float halfX = descriptor.Size.X * 0.5f;
            float halfY = descriptor.Size.Y * 0.5f;
            float deltaX = descriptor.Size.X / (resX - 1);
            float deltaY = descriptor.Size.Y / (resY - 1);

            Vector3 normal = new Vector3(0, 0, -1);
            if (axis == PlaneAxis.XZ) normal = Vector3.Up;
            else if (axis == PlaneAxis.YZ) normal = Vector3.Right;
            // Whether a triangle turning anticlockwise in plane coordinates faces the normal.
            bool anticlockwise = Vector3.Dot(Vector3.Cross(axis.RemapFromXY(1, 0), axis.RemapFromXY(0, 1)), normal) > 0;

            for (int j = 0; j < resY; j++)
            {
                float shift = (j % 2) * deltaX * 0.5f;
                for (int i = 0; i < resX; i++)
                {
                    var uv = new Vector2((float)i / (resX - 1), 1f - (float)j / (resY - 1));
                    appendVertex(axis.RemapFromXY(-halfX + i * deltaX + shift, -halfY + j * deltaY), normal, uv);
                }
            }

            for (int j = 0; j < resY - 1; j++)
            {
                int row = j * resX;
                int next = row + resX;
                for (int i = 0; i < resX - 1; i++)
                {
                    // In plane coordinates (x right, y up) these run anticlockwise.
                    Int3 t0, t1;
                    if (j % 2 == 0)
                    {
                        // The next row is shifted right: its vertex i lies between i and i+1.
                        t0 = new Int3(row + i, row + i + 1, next + i);
                        t1 = new Int3(row + i + 1, next + i + 1, next + i);
                    }
                    else
                    {
                        // This row is shifted right: the next row's vertex i+1 lies between i and i+1.
                        t0 = new Int3(row + i, next + i + 1, next + i);
                        t1 = new Int3(row + i, row + i + 1, next + i + 1);
                    }
                    appendTriangle(anticlockwise ? t0 : new Int3(t0.X, t0.Z, t0.Y));
                    appendTriangle(anticlockwise ? t1 : new Int3(t1.X, t1.Z, t1.Y));
                }
            }
        }
    }
}
