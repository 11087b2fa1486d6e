/*
 * Randomizes the size of emitted particles on the GPU from a table of random floats. It works like
 * PositionJitter with a scalar Amount, and adds CustomBufferView, an optional caller-supplied
 * table that replaces the built-in 65536-entry one at compute read slot 0. Apply refreshes the
 * constant data from the public fields, binds the chosen table and dispatches over the emitted
 * particles. For a custom table only, it then unbinds slot 0 again.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class SizeJitter : IParticleBehaviour, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private JitterShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;
        private StructuredBufferReadView jitterBufferView;

        public float Amount;
        public int Seed;
        /// <summary>
        /// Dispose never touches this view, and JitterCount stays 65536 whichever table is bound.
        /// </summary>
        public StructuredBufferReadView CustomBufferView;

        public ParticleBehaviourKind Kind { get { return ParticleBehaviourKind.PostEmitInitializer; } }
        public string Name { get { return "Size Jitter"; } }
        /// <summary>
        /// Reads no attributes and writes Size.
        /// </summary>
        public BindingRequirements? BindingRequirements { get { return new BindingRequirements(ParticleAttribute.None, ParticleAttribute.Size, true); } }
        public bool Enabled { get; set; }

        private struct data
        {
            public float Amount;
            public uint JitterCount;
            public uint JitterSeed;
        }

        public SizeJitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<JitterShaders>();
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
            // Only the read view outlives the using block, and Dispose frees it.
            using (var jitterBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(RandomGenerator.GenerateFloat(65536, 0, 1)))
                jitterBufferView = jitterBuffer.AcquireReadView();

            bufferData.JitterCount = 65536;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref cbuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref jitterBufferView);
            // The shader collection came from the factory, so it is returned with Release rather
            // than disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            bufferData.Amount = Amount;
            bufferData.JitterSeed = (uint)Seed;
            graphicsContext.SetComputeState(shaders.ApplySize());
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            if(CustomBufferView != null)
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(CustomBufferView, 0, ResourceBindingStageFlags.Compute);
            }
            else
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(jitterBufferView, 0, ResourceBindingStageFlags.Compute);
            }
            behaviourContext.DispatchEmitted(graphicsContext);
            // Only the custom view is unbound, so the caller's buffer is not left in slot 0 after
            // this behaviour runs; the built-in table stays bound.
            if (CustomBufferView != null)
            {
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            }
        }
    }
}
