/*
 * Multiplies particle forces by a noise field in the pre-integrate stage.
 * ForceNoiseMultiplierShaders holds the compute variants indexed by the selection flag.
 * NoiseForceMultiplier stores Frequency, Strength and Offset in a padded CPU struct. On each Apply
 * it selects a variant, uploads the struct to a dynamic constant buffer at slot 0, and dispatches
 * over the particles. Dispose frees the constant buffer and returns the shared shader collection
 * to the factory.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection(
       name: "Particles : noise force multiplier",
       storage: SchaderCollectionStorage.Default)]
    public class ForceNoiseMultiplierShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/preintegrate/NoiseForceMultiplier.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// Slot 0 is the plain variant and slot 1 is the selection variant.
        /// </summary>
        public ComputeShaderResource GetShader(bool useSelection)
        {
            var index = useSelection ? 1 : 0;
            return cs[index];
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(cs);
        }
    }


    public class NoiseForceMultiplier : IParticleBehaviour, IDisposable
    {
        public string Name => "Noise Force Multiplier";
        /// <summary>
        /// Like the other setters, this only changes the CPU copy. The value is uploaded with the
        /// rest of the struct at the next Apply.
        /// </summary>
        public Vector3 Strength
        {
            set { bufferData.Strength = value; }
        }
        public Vector3 Frequency
        {
            set { bufferData.Frequency = value; }
        }
        public Vector3 Offset
        {
            set { bufferData.Offset = value; }
        }



        /// <summary>
        /// Each float3 is followed by a padding float so that every vector starts on a 16-byte
        /// boundary, as HLSL constant buffer packing requires. The offsets are Frequency 0,
        /// Strength 16 and Offset 32. Removing a pad would shift every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 16)]
        private struct data
        {
            public Vector3 Frequency;
            public float _dummy;
            public Vector3 Strength;
            public float _dummy2;
            public Vector3 Offset;
        }

        private Direct3D11GraphicsDevice graphicsDevice;
        private ForceNoiseMultiplierShaders shaders;


        private data bufferData;
        private DynamicConstantBuffer cbuffer;


        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
        public bool Enabled { get; set; }
        /// <summary>
        /// A new instance is returned on each read. It names Position and Force as the attributes
        /// used.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Position,
                    ParticleAttribute.Force,
                    true);
            }
        }

        public NoiseForceMultiplier(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceNoiseMultiplierShaders>(SchaderCollectionStorage.PreferShared);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

            // The struct is written after the shader is chosen and before the dispatch, so the
            // latest setter values apply to this pass.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);

            // The buffer goes to compute constant slot 0 and is left bound after the dispatch.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
            

            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {

            // The constant buffer belongs to this instance and is disposed. The shader collection
            // may be shared, so it is released through the factory instead.
            this.cbuffer.Dispose();
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
