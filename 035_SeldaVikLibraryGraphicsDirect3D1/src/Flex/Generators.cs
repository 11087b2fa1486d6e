/*
 * Builds Flex particle shapes and cloth by appending to the host in a fixed order: particles
 * first, then springs between their indices, then triangles. Triangle normals are read back from
 * the host's position buffer, so a shape's particles must exist before AppendTriangles runs. Each
 * builder reads the host's particle count before appending and offsets its local indices by it,
 * which makes every index absolute. Particle shapes share CreateParticleShape, which takes a test
 * per lattice cell. Cloth shares CreateCloth, which takes position and UV functions of (u, v) in
 * 0..1. The mesh builder also adds an inflatable over the triangle range it wrote.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Flex;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Fills a Flex environment host with particle shapes and cloth: particle grids, discs and
    /// balls (optionally one rigid body each), spring grids over a patch, subdivided triangles and
    /// closed triangle meshes (with an inflatable). Particles are spaced by the radius given;
    /// cloth gets stretch springs along its edges, shear springs across its quads and bend springs
    /// over two edges, and its triangles as dynamic triangles and display indices. The phase and
    /// group arguments are taken as callers pass them; the host gives every particle the group of
    /// its buffer host.
    /// </summary>
    public static class Generators
    {
        /// <summary>
        /// Seeded with 0, so the same order of calls gives the same jitter on every run; every
        /// shape draws from this one generator.
        /// </summary>
        static readonly Random random = new Random(0);

        static Vector3 Jitter(float jitter)
        {
            // Each component is uniform in -jitter..jitter, so a jitter of 0 leaves the lattice
            // exact.
            return new Vector3((float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1, (float)random.NextDouble() * 2 - 1) * jitter;
        }

        public static void CreateParticleGrid(FlexEnvironmentHost host, Matrix transform, Vector3 lower, int dimx, int dimy, int dimz,
            float radius, Vector3 velocity, float invMass, bool rigid, float rigidStiffness, float jitter)
        {
            // The test accepts every cell, so the result is a full dimx by dimy by dimz box of
            // particles.
            CreateParticleShape(host, transform, lower, dimx, dimy, dimz, radius, velocity, invMass, rigid, rigidStiffness, jitter, (x, y, z) => true);
        }

        /// <summary>A disc dim particles across, in the XZ plane.</summary>
        public static void CreateParticleCircle(FlexEnvironmentHost host, Matrix transform, Vector3 lower, int dim,
            float radius, Vector3 velocity, float invMass, bool rigid, float rigidStiffness, float jitter)
        {
            // Keeps the cells whose squared distance from the grid centre is at most (dim/2)^2.
            // For dim 4 the centre is 1.5 and the limit is 4: corner (0,0) gives 4.5 and is
            // dropped, (0,1) gives 2.5 and is kept, so 12 of the 16 cells remain.
            float centre = (dim - 1) * 0.5f, limit = dim * dim * 0.25f;
            CreateParticleShape(host, transform, lower, dim, 1, dim, radius, velocity, invMass, rigid, rigidStiffness, jitter,
                (x, y, z) => (x - centre) * (x - centre) + (z - centre) * (z - centre) <= limit);
        }

        /// <summary>A ball dim particles across.</summary>
        public static void CreateParticleSphere(FlexEnvironmentHost host, Matrix transform, Vector3 lower, int dim,
            float radius, Vector3 velocity, float invMass, bool rigid, float rigidStiffness, float jitter)
        {
            // The same test as the disc with y added, so cells outside the inscribed sphere are
            // skipped; for dim 1 the single cell (distance 0, limit 0.25) is kept.
            float centre = (dim - 1) * 0.5f, limit = dim * dim * 0.25f;
            CreateParticleShape(host, transform, lower, dim, dim, dim, radius, velocity, invMass, rigid, rigidStiffness, jitter,
                (x, y, z) => (x - centre) * (x - centre) + (y - centre) * (y - centre) + (z - centre) * (z - centre) <= limit);
        }

        static void CreateParticleShape(FlexEnvironmentHost host, Matrix transform, Vector3 lower, int dimx, int dimy, int dimz,
            float radius, Vector3 velocity, float invMass, bool rigid, float rigidStiffness, float jitter, Func<int, int, int, bool> inside)
        {
            // One body collects every particle of the shape; it is handed to the host only when
            // rigid is set.
            var body = new RigidBodyDesc { Stiffness = rigidStiffness };
            for (int x = 0; x < dimx; x++)
            {
                for (int y = 0; y < dimy; y++)
                {
                    for (int z = 0; z < dimz; z++)
                    {
                        if (!inside(x, y, z))
                            continue;

                        // The lattice spacing is radius, and jitter is added before transform, so
                        // the jitter is scaled and rotated together with the grid.
                        var position = Vector3.TransformCoordinate(lower + new Vector3(x, y, z) * radius + Jitter(jitter), transform);
                        // The count is read before AppendParticle, so the point names the particle
                        // that is about to be added.
                        body.Points.Add(new RigidBodyPointDesc { Index = host.bufferHost.ParticleCount });
                        host.AppendParticle(position, invMass, velocity);
                    }
                }
            }

            // A test that rejects every cell leaves no points, and no empty body is appended.
            if (rigid && body.Points.Count > 0)
            {
                host.rigidBodyHost.Append(body);
            }
        }

        /// <summary>A cloth of dx by dy particles spaced by radius in the XZ plane from lower.</summary>
        public static void CreateSpringGrid(FlexEnvironmentHost host, Vector3 lower, int dx, int dy, float radius, int phase,
            float stretchStiffness, float bendStiffness, float shearStiffness, Vector3 velocity, float invMass)
        {
            // u and v run 0..1, so the cloth spans (dx-1)*radius along X and (dy-1)*radius along
            // Z; a dx or dy below 2 creates nothing, because CreateCloth returns early.
            CreateCloth(host, dx, dy, (u, v) => lower + new Vector3(u * (dx - 1) * radius, 0, v * (dy - 1) * radius), (u, v) => new Vector2(u, v),
                stretchStiffness, bendStiffness, shearStiffness, velocity, invMass, false, false);
        }

        /// <summary>
        /// A cloth over the patch a-b (first row), c-d (last row), with subDivX by subDivY quads.
        /// Pinned corners get no mass; a two-sided patch shows its triangles from both sides.
        /// </summary>
        public static void CreateSpringGridFromPatch(FlexEnvironmentHost host, Vector3 a, Vector3 b, Vector3 c, Vector3 d, int subDivX, int subDivY,
            int phase, float stiffness, float bendStiffness, float shearStiffness, Vector3 velocity, float invMass, bool pinCorners, bool twoSided)
        {
            // subDivX quads need subDivX + 1 particles per row. u moves from a to b on the first
            // row and from c to d on the last, and v moves between the two rows.
            CreateCloth(host, subDivX + 1, subDivY + 1, (u, v) => Bilinear(a, b, c, d, u, v), (u, v) => new Vector2(u, v),
                stiffness, bendStiffness, shearStiffness, velocity, invMass, pinCorners, twoSided);
        }

        public static void CreateSpringGridFromPatchUv(FlexEnvironmentHost host, Vector3 a, Vector3 b, Vector3 c, Vector3 d,
            Vector2 uva, Vector2 uvb, Vector2 uvc, Vector2 uvd, int subDivX, int subDivY, int phase, float stiffness, float bendStiffness,
            float shearStiffness, Vector3 velocity, int groupIndex, bool pinCorners, bool twoSided, float invMass = 1.0f)
        {
            // UVs are blended with the same u, v weights as the positions, so uva..uvd belong to
            // corners a..d.
            CreateCloth(host, subDivX + 1, subDivY + 1, (u, v) => Bilinear(a, b, c, d, u, v),
                (u, v) => Vector2.Lerp(Vector2.Lerp(uva, uvb, u), Vector2.Lerp(uvc, uvd, u), v),
                stiffness, bendStiffness, shearStiffness, velocity, invMass, pinCorners, twoSided);
        }

        static Vector3 Bilinear(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float u, float v)
        {
            return Vector3.Lerp(Vector3.Lerp(a, b, u), Vector3.Lerp(c, d, u), v);
        }

        static void CreateCloth(FlexEnvironmentHost host, int countX, int countY, Func<float, float, Vector3> position, Func<float, float, Vector2> uv,
            float stretchStiffness, float bendStiffness, float shearStiffness, Vector3 velocity, float invMass, bool pinCorners, bool twoSided)
        {
            // A single row or column has no quads, so nothing is appended, not even particles.
            if (countX < 2 || countY < 2)
                return;

            // Particles are laid out row by row from start, so index(x, y) = start + y * countX +
            // x.
            int start = host.bufferHost.ParticleCount;
            Func<int, int, int> index = (x, y) => start + y * countX + x;
            for (int y = 0; y < countY; y++)
            {
                for (int x = 0; x < countX; x++)
                {
                    // u and v reach exactly 1 on the last column and the last row.
                    float u = x / (float)(countX - 1), v = y / (float)(countY - 1);
                    // Only the four grid corners match; pinning gives them an inverse mass of 0.
                    bool corner = (x == 0 || x == countX - 1) && (y == 0 || y == countY - 1);
                    host.AppendParticle(position(u, v), pinCorners && corner ? 0.0f : invMass, velocity, uv(u, v));
                }
            }

            // Each particle gets stretch springs to its right and lower neighbours, bend springs
            // to the particles two steps right and down, and shear springs on both diagonals of
            // its quad. For 3 by 2 particles this gives 7 stretch, 2 bend and 4 shear springs.
            for (int y = 0; y < countY; y++)
            {
                for (int x = 0; x < countX; x++)
                {
                    if (x + 1 < countX) host.AppendString(index(x, y), index(x + 1, y), stretchStiffness);
                    if (y + 1 < countY) host.AppendString(index(x, y), index(x, y + 1), stretchStiffness);
                    if (x + 2 < countX) host.AppendString(index(x, y), index(x + 2, y), bendStiffness);
                    if (y + 2 < countY) host.AppendString(index(x, y), index(x, y + 2), bendStiffness);
                    if (x + 1 < countX && y + 1 < countY)
                    {
                        host.AppendString(index(x, y), index(x + 1, y + 1), shearStiffness);
                        host.AppendString(index(x + 1, y), index(x, y + 1), shearStiffness);
                    }
                }
            }

            // Two triangles per quad, filled in row order through t.
            var triangles = new Int3[(countX - 1) * (countY - 1) * 2];
            for (int y = 0, t = 0; y + 1 < countY; y++)
            {
                for (int x = 0; x + 1 < countX; x++)
                {
                    // Both triangles share the diagonal from (x, y) to (x + 1, y + 1).
                    triangles[t++] = new Int3(index(x, y), index(x, y + 1), index(x + 1, y + 1));
                    triangles[t++] = new Int3(index(x, y), index(x + 1, y + 1), index(x + 1, y));
                }
            }
            // This runs after the particle loop because AppendTriangles reads these particles'
            // positions to compute normals.
            AppendTriangles(host, triangles, twoSided);
        }

        /// <summary>A triangle split once at its edge midpoints into four.</summary>
        public static void CreateSubDivTriangle(FlexEnvironmentHost host, Vector3 p1, Vector3 p2, Vector3 p3, int phase, float stiffness,
            Vector3 velocity, float invMass)
        {
            // The default UVs put p1 at (0,0), p2 at (1,0) and p3 at (0,1).
            CreateSubDivTriangleUV(host, p1, p2, p3, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), phase, stiffness, velocity, invMass);
        }

        public static void CreateSubDivTriangleUV(FlexEnvironmentHost host, Vector3 p1, Vector3 p2, Vector3 p3, Vector2 uv1, Vector2 uv2, Vector2 uv3,
            int phase, float stiffness, Vector3 velocity, float invMass)
        {
            // Local order: 0..2 are the corners, 3 is the midpoint of p1-p2, 4 of p2-p3 and 5 of
            // p3-p1.
            int start = host.bufferHost.ParticleCount;
            host.AppendParticle(p1, invMass, velocity, uv1);
            host.AppendParticle(p2, invMass, velocity, uv2);
            host.AppendParticle(p3, invMass, velocity, uv3);
            host.AppendParticle((p1 + p2) * 0.5f, invMass, velocity, (uv1 + uv2) * 0.5f);
            host.AppendParticle((p2 + p3) * 0.5f, invMass, velocity, (uv2 + uv3) * 0.5f);
            host.AppendParticle((p3 + p1) * 0.5f, invMass, velocity, (uv3 + uv1) * 0.5f);

            // Three corner triangles around the centre triangle (3, 4, 5), each wound in the same
            // turning order as p1, p2, p3.
            var triangles = new[]
            {
                new Int3(start + 0, start + 3, start + 5),
                new Int3(start + 3, start + 1, start + 4),
                new Int3(start + 5, start + 4, start + 2),
                new Int3(start + 3, start + 4, start + 5)
            };
            // One spring per triangle edge. The three inner edges belong to both the centre
            // triangle and a corner triangle, so each gets two springs, 12 in all.
            foreach (var triangle in triangles)
            {
                host.AppendString(triangle.X, triangle.Y, stiffness);
                host.AppendString(triangle.Y, triangle.Z, stiffness);
                host.AppendString(triangle.Z, triangle.X, stiffness);
            }
            AppendTriangles(host, triangles, false);
        }

        /// <summary>
        /// One particle a vertex of a closed mesh, its stretch and bend constraints as springs, and
        /// an inflatable over its triangles at the pressure given.
        /// </summary>
        public static void CreateTriangleMesh(FlexEnvironmentHost host, Vector3[] positions, Vector2[] uvs, Int3[] indices, int phase,
            float stretchStiffness, float bendStiffness, Vector3 velocity, float invMass, float pressure, bool flipNormals)
        {
            int start = host.bufferHost.ParticleCount;
            for (int i = 0; i < positions.Length; i++)
            {
                // Without uvs every particle gets the zero UV; when uvs are given, the array is
                // indexed by each position index.
                host.AppendParticle(positions[i], invMass, velocity, uvs != null ? uvs[i] : Vector2.Zero);
            }

            var faces = new Int3[indices.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                // Swapping Y and Z reverses the winding, which turns each face normal the other
                // way.
                faces[i] = flipNormals ? new Int3(indices[i].X, indices[i].Z, indices[i].Y) : indices[i];
            }

            // The mesh works in local indices 0..positions.Length-1, and its constraints are
            // shifted by start below.
            var mesh = new ClothMesh(positions, faces);
            for (int i = 0; i < mesh.constraints.Count; i++)
            {
                var constraint = mesh.constraints[i];
                // Bend constraints take bendStiffness; every other kind takes stretchStiffness.
                host.AppendString(start + constraint.Index0, start + constraint.Index1,
                    constraint.Kind == ClothConstraintKind.Bend ? bendStiffness : stretchStiffness);
            }
            // Called before RestVolume and ConstraintScale are read for the inflatable.
            mesh.ComputeVolume();

            // Read before AppendTriangles, so it marks where this mesh's triangles begin in the
            // triangle host.
            int firstTriangle = host.triangleHost.TriangleCount;
            var triangles = new Int3[faces.Length];
            for (int i = 0; i < faces.Length; i++)
            {
                triangles[i] = new Int3(start + faces[i].X, start + faces[i].Y, start + faces[i].Z);
            }
            AppendTriangles(host, triangles, false);
            // The inflatable covers faces.Length triangles starting at firstTriangle.
            host.inflatableHost.Append(firstTriangle, faces.Length, mesh.RestVolume, pressure, mesh.ConstraintScale);
        }

        /// <summary>
        /// Appends triangles (particle indices) with their normals as dynamic triangles, and as one
        /// displayed geometry (twice, the second reversed, when two-sided).
        /// </summary>
        static void AppendTriangles(FlexEnvironmentHost host, Int3[] triangles, bool twoSided)
        {
            // The display indices appended from here on form the one geometry described at the
            // end.
            int displayStart = host.geometryDisplayHost.geometryIndices.Count;
            foreach (var triangle in triangles)
            {
                var p0 = (Vector3)host.bufferHost.positions[triangle.X];
                var p1 = (Vector3)host.bufferHost.positions[triangle.Y];
                var p2 = (Vector3)host.bufferHost.positions[triangle.Z];
                // The normal is (p1 - p0) x (p2 - p0), so it follows the winding, and reversing a
                // triangle reverses its normal.
                host.AppendTriangle(triangle.X, triangle.Y, triangle.Z, Vector3.Normalize(Vector3.Cross(p1 - p0, p2 - p0)));
                host.AppendDisplayIndex(triangle.X);
                host.AppendDisplayIndex(triangle.Y);
                host.AppendDisplayIndex(triangle.Z);
                // The back copy swaps Y and Z so its winding faces the other way; the dynamic
                // triangle is still appended only once.
                if (twoSided)
                {
                    host.AppendDisplayIndex(triangle.X);
                    host.AppendDisplayIndex(triangle.Z);
                    host.AppendDisplayIndex(triangle.Y);
                }
            }

            // IndexCount is 3 per triangle, or 6 when two-sided.
            host.AppendGeometryDescription(new GeometryDisplayDescription
            {
                StartIndex = displayStart,
                IndexCount = host.geometryDisplayHost.geometryIndices.Count - displayStart,
                topology = PrimitiveTopology.TriangleList
            });
        }
    }
}
