/*
 * Builds a deferred action that seeds a flat grid of particles joined by springs in one direction.
 * This stores the settings and returns Apply. Apply appends resolutionX × resolutionY particles,
 * gives one edge zero mass and adds one spring per adjacent pair in the chosen direction. It
 * records two display indices per spring and finally registers a LineList geometry description
 * covering those indices. Every particle index is offset by the host's particle count on entry, so
 * the grid can follow particles added by other actions.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexSpingGridAction : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private bool enabled;
        private float stiffness = 1.0f;
        private int resolutionX = 6;
        private int resolutionY = 4;
        private Vector2 spacing;
        private Vector3 center;
        private bool vertical;
        private Vector3 velocityScale;

        public FlexSpingGridAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata(
        "flt.library.graphics.direct3d11.particles.flex.springGrid",
        "SpringGrid",
        category: "Flex",
        SubCategory = "Direct3D11",
        Author = "jmorrow",
        Help = ""
        )]
        [Operator(false)]
        public Action<FlexEnvironmentHost> This(
            Vector3 center,
            [Default(1.0f)] Vector2 spacing,
            [Default(0.0f)] Vector3 velocityScale,
            bool enabled = true,
            int resolutionX = 6,
            int resolutionY = 4,
            float stiffness = 1.0f,
            bool vertical = false)
        {
            this.center = center;
            this.enabled = enabled;
            this.spacing = spacing;
            this.stiffness = stiffness;
            this.resolutionX = resolutionX;
            this.resolutionY = resolutionY;
            this.vertical = vertical;
            this.velocityScale = velocityScale;
            return Apply;
        }
        
        private void Apply(FlexEnvironmentHost host)
        {
            if (enabled)
            {
                // The host's particle count before this grid is appended; every spring and display
                // index below is offset by it.
                int particleCount = host.bufferHost.ParticleCount;

                // Grid coordinates run from 0 to (n-1)/n, not to 1. With resolutionX = 6, the X
                // step is 1/6 and the last column sits at 5/6.
                float stepX = 1.0f / resolutionX;
                float stepY = 1.0f / resolutionY;

                // Start of this grid's display indices in the host's index list, taken before any
                // are appended.
                int indexCount = host.geometryDisplayHost.geometryIndices.Count;
                int springCount = 0;

                Vector2 halfExtend = new Vector2(stepX, stepY);

                int xVerts = resolutionX;
                int yVerts = resolutionY;

                int numSpringsY = resolutionY - 1;

                // The fixed seed 12 gives identical initial velocities on every Apply with the
                // same inputs.
                Random rand = new Random(12);

                //We create the points 
                for (int y = 0; y < resolutionY; y++)
                {
                    for (int x = 0; x < resolutionX; x++)
                    {
                        Vector2 p = new Vector2(x, y) * halfExtend;
                        // Subtracting 0.5 offsets the grid from center. With resolution 6, the X
                        // offsets span -0.5 to about 0.333 before scaling by spacing.X. Z always
                        // stays at center.Z.
                        Vector2 points = p - new Vector2(0.5f);

                        Vector3 position = this.center;
                        position.X += points.X * this.spacing.X;
                        position.Y += points.Y * this.spacing.Y;

                        float mass = 1.0f;
                        // In vertical mode the x == 0 column gets zero mass; otherwise the row y
                        // == resolutionY - 1 does.
                        if (this.vertical == true && x == 0)
                        {
                            mass = 0.0f;
                        }
                        else if (this.vertical == false && y == numSpringsY)
                        {
                            mass = 0.0f;
                        }

                        // Each velocity component is drawn between -velocityScale and
                        // +velocityScale; with the default of zero every particle starts at rest.
                        Vector3 vel = RandomUtil.NextVector3(rand, -this.velocityScale, this.velocityScale);

                        // V is flipped after the position was computed from the unflipped p, so
                        // row 0 gets V = 1.
                        p.Y = 1.0f - p.Y;
                        host.AppendParticle(position, mass, vel, p);
                    }
                }

                // We create the springs


                for (int x = 0; x < xVerts; ++x)
                {
                    // The particle index is row-major, y * resolutionX + x, matching the creation
                    // loop even though this loop has x outermost.
                    for (int y = 0; y < yVerts; ++y)
                    {
                        int i1 = y * xVerts + x;

                        // Vertical mode links each particle to its left neighbour; otherwise it
                        // links to the one a row below (i1 - resolutionX). At 6×4 that is 5 × 4 =
                        // 20 springs or 6 × 3 = 18.
                        if (this.vertical)
                        {
                            if (x > 0)
                            {
                                int i2 = i1 - (1);
                                host.springHost.Append(host.bufferHost.positions, particleCount + i1, particleCount + i2, stiffness: this.stiffness);
                                host.AppendDisplayIndex(particleCount + i1);
                                host.AppendDisplayIndex(particleCount + i2);
                                // springCount counts display indices, two per spring, so
                                // IndexCount covers both ends of every line.
                                springCount += 2;
                            }
                        }
                        else
                        {
                            if (y > 0)
                            {
                                int i2 = i1 - resolutionX;
                                host.springHost.Append(host.bufferHost.positions, particleCount + i1, particleCount + i2, stiffness: this.stiffness);
                                host.AppendDisplayIndex(particleCount + i1);
                                host.AppendDisplayIndex(particleCount + i2);
                                springCount += 2;
                            }
                        }
                    }
                }

                // We store the geometry

                GeometryDisplayDescription geometryDesc = new GeometryDisplayDescription()
                {
                    IndexCount = springCount,
                    StartIndex = indexCount,
                    topology = PrimitiveTopology.LineList
                };

                host.AppendGeometryDescription(geometryDesc);
            }
        }

        public void Dispose()
        {
        }
    }
}
