/*
 * Applies a force factor chosen by emitter id in the pre-integrate stage. ForceByEmitterIdShaders
 * holds the two selection variants. ForceByEmitterId gets the shaders from the device factory, and
 * on Apply it binds CustomForceFactorBuffer at the context's first free read slot, dispatches over
 * the particles, and unbinds the slot again. Unlike the custom-buffer behaviour, it does not check
 * whether an attribute is present before running.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    [ShaderCollection(
       name: "Particles : force by emitter id",
       storage: SchaderCollectionStorage.Default)]
    public class ForceByEmitterIdShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/preintegrate/ForceByEmitterId.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// The selection flag alone picks the slot: 0 for plain and 1 for selection.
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

    public class ForceByEmitterId : IParticleBehaviour, IDisposable
    {


        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ForceByEmitterIdShaders shaders;

        /// <summary>
        /// The buffer is supplied by the caller and bound as-is on every Apply.
        /// </summary>
        public StructuredBufferReadView CustomForceFactorBuffer;

        public string Name => "Force By Emitter Id";
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
        public bool Enabled { get; set; }

        /// <summary>
        /// A fresh instance is built each time. It names EmitterID and Force as the attributes
        /// involved.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.EmitterID,
                    ParticleAttribute.Force,
                    true);
            }
        }



        public ForceByEmitterId(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByEmitterIdShaders>(SchaderCollectionStorage.PreferShared);

        }
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {

            // Apply always runs, whatever attributes the binder holds. The shader, buffer and
            // dispatch steps follow in a fixed order.
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

            graphicsContext.ResourceBindings.AttachBufferReadView(this.CustomForceFactorBuffer,
                behaviourContext.StartReadSlot,
                ResourceBindingStageFlags.Compute);

            behaviourContext.DispatchAll(graphicsContext);

            // Detaching after the dispatch frees StartReadSlot for whatever binds there next.
            graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot,
                ResourceBindingStageFlags.Compute);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
