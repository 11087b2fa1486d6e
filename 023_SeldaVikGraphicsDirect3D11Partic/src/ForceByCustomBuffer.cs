/*
 * Scales particle forces with values from a caller-supplied structured buffer in the pre-integrate
 * stage. ForceByCustomBufferShaders holds the two selection variants. ForceByCustomBuffer gets
 * them from the device factory, and on Apply it runs only when the particle binder has the Custom
 * attribute. It then binds CustomForceFactorBuffer at the context's first free read slot,
 * dispatches, and unbinds that slot. There is no constant buffer, so the only per-instance GPU
 * input is that buffer.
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
       name: "Particles : force by custom id buffer",
       storage: SchaderCollectionStorage.Default)]
    public class ForceByCustomBufferShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/preintegrate//ForceByCustomBuffer.fx",
            entryPoint: "CS",
            shaderType: ShaderByteCodeType.ComputeShader)]
        [ShaderBoolMacro("PARTICLE_USE_SELECTION", ShaderBoolMacro.Mode.ZeroOne)]
        private ComputeShaderResource[] cs;

        /// <summary>
        /// Index 0 is the variant without selection and index 1 is the variant with it.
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

    public class ForceByCustomBuffer : IParticleBehaviour, IDisposable
    {


        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ForceByCustomBufferShaders shaders;

        /// <summary>
        /// The caller assigns this field. Apply binds it as given, with no check, whenever the
        /// Custom attribute is present.
        /// </summary>
        public StructuredBufferReadView CustomForceFactorBuffer;

        public string Name => "Force By Custom Buffer";
        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
        public bool Enabled { get; set; }

        /// <summary>
        /// A new requirement object is returned on each read. It pairs the Custom attribute with
        /// Force.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Custom,
                    ParticleAttribute.Force,
                    true);
            }
        }



        public ForceByCustomBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The collection is obtained as PreferShared from the factory, so it is released back
            // to the factory rather than disposed here.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByCustomBufferShaders>(SchaderCollectionStorage.PreferShared);

        }
        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // When the particle set has no Custom attribute the whole pass is skipped. No shader
            // is set and nothing is dispatched.
            if (behaviourContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom))
            {
                graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));

                // The buffer goes into StartReadSlot, the first read slot the behaviour context
                // leaves free.
                graphicsContext.ResourceBindings.AttachBufferReadView(this.CustomForceFactorBuffer,
                    behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);

                behaviourContext.DispatchAll(graphicsContext);

                // This unbinds the slot after the dispatch so the custom buffer does not stay
                // attached for later passes that reuse StartReadSlot.
                graphicsContext.ResourceBindings.DetachResourceReadView(behaviourContext.StartReadSlot,
                    ResourceBindingStageFlags.Compute);
            }
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
