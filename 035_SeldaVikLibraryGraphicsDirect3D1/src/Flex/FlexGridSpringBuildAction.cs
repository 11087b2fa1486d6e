/*
 * Builds Flex springs over particles that already exist in the simulation rather than over a mesh.
 * Each of the two operators reads the particle position buffer back to the CPU and takes the
 * emitted particle count. It splits the particles into consecutive fixed-size groups and links
 * each particle to the next one in its group with a spring whose rest length is their current
 * distance. Both follow the same call order: This stores parameters in fields and returns Apply,
 * which the solver later invokes. Particles past the last full group get no springs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Library.Graphics;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// Chains consecutive particles in groups of springGridCount (four by default, giving springs 0-1,
    /// 1-2, 2-3) from their current positions.
    /// </summary>
    [ServiceImporter]
    public class FlexGridSpringBuildAction : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;

        bool enabled;

        /// <summary>
        /// Group size. Zero makes the integer division in Apply throw DivideByZeroException, and 1
        /// yields groups with no springs.
        /// </summary>
        int springGridCount = 4;

        float stiffness = 1f;

        public FlexGridSpringBuildAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.buildgridsprings",
            "SpringGrid",
            "Flex",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "")]
        [Operator(false)]
        public Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, ParticleBehaviourContext> This(
            bool enabled = true,
            int springGridCount = 4,
            float stiffness = 1f
            )
        {
            this.springGridCount = springGridCount;
            this.enabled = enabled;
            this.stiffness = stiffness;

            return Apply;
        }

        void Apply(SeldaVik.Graphics.Direct3D11.Flex.Solver solver, ParticleBehaviourContext behaviourContext)
        {
            if(enabled)
            {
                Buffer posBuffer = behaviourContext.ResourceBinder.DataStore.
                    GetReadView(ParticleAttribute.Position).ParentBuffer;

                // Rest lengths come from positions read back at the moment Apply runs, so the
                // springs preserve the current layout.
                Vector3[] posData = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posBuffer);

                // EmitCount is a uint cast to int here; only particles below this count are
                // linked.
                int count = (int)behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;

                List<float> restlen = new List<float>();
                List<int> springIds = new List<int>();
                List<float> coeffs = new List<float>();


                // The loop runs count / springGridCount times and steps indices by springGridCount. For
                // example, count 12 with springGridCount 4 gives 3 groups and 9 springs.
                for (int s = 0; s < count / springGridCount; s++)
                {
                    // A group of n particles gets n-1 springs, one between each neighbouring pair,
                    // and no spring crosses into the next group.
                    for (int j = 0; j < springGridCount - 1; j++)
                    {
                        // For example, with a group size of 4, group 2 starts at particle 8 and
                        // links 8-9, 9-10 and 10-11.
                        int index0 = s * springGridCount + j;

                        Vector3 p0, p1;

                        p0 = posData[index0];
                        p1 = posData[index0 + 1];

                        springIds.Add(index0); springIds.Add(index0 + 1);
                        restlen.Add(Vector3.Distance(p0, p1));
                        coeffs.Add(stiffness);
                    }
                }


                // set
                solver.SetSprings(springIds.ToArray(), restlen.ToArray(), coeffs.ToArray());
            }
        }


        public void Dispose()
        {
            
        }
    }


    /// <summary>
    /// Builds the same per-group chain as the grid action above, with each group of
    /// strandResolution consecutive particles treated as one strand.
    /// </summary>
    [ServiceImporter]
    public class FlexBuildStrandsAction : IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;


        bool enabled;

        /// <summary>
        /// Particles per strand; zero makes the division in Apply throw DivideByZeroException.
        /// </summary>
        int strandResolution = 4;

        float stiffness = 1f;

        public FlexBuildStrandsAction(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.buildstrands",
            "Strands",
            "Flex",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "")]
        [Operator(false)]
        public Action<SeldaVik.Graphics.Direct3D11.Flex.Solver, ParticleBehaviourContext> This(
            bool enabled = true,
            int strandResolution = 4,
            float stiffness = 1f
            )
        {
            this.strandResolution = strandResolution;
            this.enabled = enabled;
            this.stiffness = stiffness;

            return Apply;
        }

        void Apply(SeldaVik.Graphics.Direct3D11.Flex.Solver solver, ParticleBehaviourContext behaviourContext)
        {
            if(enabled)
            {
                Buffer posBuffer = behaviourContext.ResourceBinder.DataStore.
                    GetReadView(ParticleAttribute.Position).ParentBuffer;

                Vector3[] posData = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(posBuffer);

                uint count = behaviourContext.CountHandler.GetEmitData(graphicsDevice.GraphicsContext).EmitCount;

                List<float> restlen = new List<float>();
                List<int> springIds = new List<int>();
                List<float> coeffs = new List<float>();

                // For example, a count of 10 with a resolution of 4 gives 2 strands and 6 springs;
                // particles 8 and 9 are left unconnected.
                int numStrands = (int)count / strandResolution;

                for (int i = 0; i < numStrands; i++)
                {
                    for(int j = 0; j < strandResolution - 1; j++)
                    {
                        // A strand's particles are contiguous: strand i owns indices
                        // i*strandResolution to i*strandResolution+strandResolution-1.
                        int index0 = i * strandResolution + j;
                        int index1 = index0 + 1;

                        Vector3 p0, p1;

                        p0 = posData[index0];
                        p1 = posData[index1];

                        springIds.Add(index0); springIds.Add(index1);
                        restlen.Add(Vector3.Distance(p0, p1));
                        coeffs.Add(stiffness);
                    }
                }


                // set
                solver.SetSprings(springIds.ToArray(), restlen.ToArray(), coeffs.ToArray());
            }
        }


        public void Dispose()
        {

        }
    }
}
