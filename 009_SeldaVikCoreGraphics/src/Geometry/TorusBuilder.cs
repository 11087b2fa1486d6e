using SharpDX;
using System;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// ResolutionY+1 rings of ResolutionX+1 vertices (the seams are repeated so u and v run fully
    /// from 0 to 1); u goes around the ring about Y, v around the tube. Two triangles per cell,
    /// wound so that the right-hand normal points out of the tube.
    /// </summary>
    public class TorusBuilder : IGeometryBuilder<Torus>
    {
        public PrimitiveInfo GetPrimitiveInfo(Torus descriptor)
        {
            int resX = descriptor.ResolutionX;
            int resY = descriptor.ResolutionY;
            float outer = descriptor.Radius + descriptor.Thickness;
            var extent = new Vector3(outer, descriptor.Thickness, outer);
            return new PrimitiveInfo((resX + 1) * (resY + 1), resX * resY * 6, new BoundingBox(-extent, extent));
        }

        public void Construct(Torus descriptor, Action<Vector3, Vector3, Vector2> appendVertex, Action<Int3> appendTriangle)
        {
            int resX = descriptor.ResolutionX;
            int resY = descriptor.ResolutionY;

            for (int j = 0; j <= resY; j++)
            {
                float v = (float)j / resY;
                double tube = 2 * Math.PI * v;
                float ct = (float)Math.Cos(tube);
                float st = (float)Math.Sin(tube);

                for (int i = 0; i <= resX; i++)
                {
                    float u = (float)i / resX;
                    double ring = 2 * Math.PI * u;
                    float cr = (float)Math.Cos(ring);
                    float sr = (float)Math.Sin(ring);

                    var normal = new Vector3(cr * ct, st, sr * ct);
                    var centre = new Vector3(cr * descriptor.Radius, 0, sr * descriptor.Radius);
                    appendVertex(centre + normal * descriptor.Thickness, normal, new Vector2(u, v));
                }
            }

            int row = resX + 1;
            for (int j = 0; j < resY; j++)
            {
                for (int i = 0; i < resX; i++)
                {
                    int a = j * row + i;
                    appendTriangle(new Int3(a, a + row, a + 1));
                    appendTriangle(new Int3(a + 1, a + row, a + row + 1));
                }
            }
        }
    }
}
