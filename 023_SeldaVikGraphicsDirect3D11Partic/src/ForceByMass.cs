/*
 * Adjusts particle force by mass in the pre-integrate stage. ForceByMassShaders holds the compute
 * variants, indexed by the selection flag. ForceByMass borrows a shared copy from the device
 * factory, and its Apply only sets the chosen variant and dispatches. It binds no constant buffer
 * or extra resource, so everything the shader reads comes through the behaviour context. Dispose
 * returns the collection to the factory.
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
       name: "Particles : force by mass",
       storage: SchaderCollectionStorage.Default)]
    public class ForceByMassShaders : IDisposable
    {
        [ShaderDescriptor(
            path: "/fx/particles/behaviours/preintegrate/ForceByMass.fx",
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


    public class ForceByMass : IParticleBehaviour, IDisposable
    {
       
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private ForceByMassShaders shaders;

        public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
        public bool Enabled { get; set; }
        public string Name => "Force by Mass";

        /// <summary>
        /// A new instance is returned on each read. It pairs Mass with Force.
        /// </summary>
        public BindingRequirements? BindingRequirements
        {
            get
            {
                return new BindingRequirements(
                    ParticleAttribute.Mass,
                    ParticleAttribute.Force,
                    true);
            }
        }

   

        public ForceByMass(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The collection is requested as PreferShared, so ownership stays with the factory.
            // Dispose releases it there rather than disposing it directly.
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ForceByMassShaders>(SchaderCollectionStorage.PreferShared);

        }

        public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
        {
            // Only the shader choice depends on this call. The selected variant runs over whatever
            // particle data the context has bound.
            graphicsContext.SetComputeState(shaders.GetShader(behaviourContext.ApplyOnSelection));
            behaviourContext.DispatchAll(graphicsContext);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }

}
