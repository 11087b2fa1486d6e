/*
 * Applies an age-driven force to particles in the pre-integrate stage. ForceByAgeShaders stores
 * the compute variants, indexed only by the selection flag. ForceByAge gets a shared copy of that
 * collection from the device factory, keeps Speed and Gamma in a CPU-side struct, and on each
 * Apply selects the variant, uploads the struct to a dynamic constant buffer, binds it at slot 0
 * and dispatches over the particles. Dispose hands the shaders back to the factory and disposes
 * the constant buffer.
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
       name: "Particles : force by age",
       storage: SchaderCollectionStorage.Default)]
    public class ForceByAgeShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/preintegrate//ForceByAge.fx",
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


    public class ForceByAge : IParticleBehaviour, IDisposable
    {
        /// <summary>
        /// The setters are write-only and only change the CPU copy. A new value reaches the GPU at
        /// the next Apply, when the whole struct is uploaded.
        /// </summary>
        public float Speed
        {
            set { bufferData.Speed = value; }
        }
        public float Gamma
        {
            set { bufferData.Gamma = value; }
        }



        /// <summary>
        /// This mirrors the constant buffer layout the shader reads: Speed at byte offset 0 and
        /// Gamma at 4. Field order must match the shader side.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack =16)]
        private struct data
        {
            public float Speed;
            public float Gamma;
        }

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ForceByAgeShaders shaders;

        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        public string Name => "Force By Age";
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
        public bool Enabled { get; set; }
        /// <summary>
        /// A new instance is built on every read. It names Age and Force as the particle attributes
        /// this behaviour works with.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Age,
                    ParticleAttribute.Force,
                    true);
            }
        }

        public ForceByAge(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The collection comes from the device's factory with PreferShared, so it may be
            // shared with other behaviours. That is why Dispose releases it through the factory
            // instead of disposing it.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByAgeShaders>(SchaderCollectionStorage.PreferShared);

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {

            // The shader is chosen per call from ApplyOnSelection, so the same behaviour can run
            // on all particles or only on the selected ones.
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

            // The constant buffer is written after the shader is set and before the dispatch, so
            // the values from the latest setter calls are used for this pass.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);

            // The buffer is bound to compute slot 0 and is not detached after the dispatch.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);


            behaviourContext.DispatchAll(graphicsContext);
        }



        /// <summary>
        /// This releases the shared shader collection and then disposes the constant buffer this
        /// instance created.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            cbuffer.Dispose();
        }
    }

}
