/*
 * Two graph nodes set up and step a GPU particle simulation. ParticleSystemProp turns flags and
 * sizes into a ParticleSystemProperties object. ParticleSystemNode.This takes that object on each
 * call and keeps one ParticleSystem, rebuilding it when any structural setting differs from the
 * copy it was built with. It then resets the system on request and runs one Apply with the frame's
 * emitters, behaviours, colliders and integrator. The four shader collections are created once in
 * the constructor, handed to every ParticleSystem the node builds, and released in Dispose. The
 * node returns the system's DefaultReader, stamped with a frame index and the last step size.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Particles;

using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ParticleSystemNode : IDisposable
    {
        /// <summary>
        /// Gives the elapsed frame time, which sets the step size when FixedTimeStep is off.
        /// </summary>
        IFlareContext flareContext;

        Direct3D11GraphicsDevice graphicsDevice;
        ParticleSystem particleSystem;

        /// <summary>
        /// Each new ParticleSystem receives these collections, and rebuilding the system does not
        /// recreate them; Dispose releases them.
        /// </summary>
        IntegratorShaders intergratorShaders;
        CounterShaders counterShaders;
        SelectionDispatchShaders selectionShaders;
        InitializerShaders initializerShaders;
        /// <summary>
        /// Stands in when the properties input is null, so a system can still be built.
        /// </summary>
        ParticleSystemProperties defaultProperties = new ParticleSystemProperties();
        /// <summary>
        /// Passed to Apply in place of the emitter list when enableEmitters is false; one shared
        /// zero-length array serves every such frame.
        /// </summary>
        IParticleEmitter[] emptyEmitter = Array.Empty<IParticleEmitter>();

        /// <summary>
        /// Counts Apply calls since the last build or reset. It is set to -1 there and incremented
        /// after each Apply, so the first stepped frame reads 0.
        /// </summary>
        int currentFrameIndex;

        public ParticleSystemNode(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            this.flareContext = flareContext;
            this.graphicsDevice = graphicsDevice;

            intergratorShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<IntegratorShaders>();
            counterShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CounterShaders>();
            selectionShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SelectionDispatchShaders>();
            initializerShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InitializerShaders>();
        }

        /// <summary>
        /// Disposes the system before releasing the shader collections it was constructed with.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref particleSystem);

            graphicsDevice.ShaderCollectionFactory.Release(intergratorShaders);
            graphicsDevice.ShaderCollectionFactory.Release(counterShaders);
            graphicsDevice.ShaderCollectionFactory.Release(selectionShaders);
            graphicsDevice.ShaderCollectionFactory.Release(initializerShaders);
        }

        /// <summary>
        /// Runs once per graph evaluation. Example: with FixedTimeStep off, 0.02 s elapsed and
        /// speed 0.5, the step is 0.01. That value goes out through timeStep and onto the reader
        /// even when enabled is false.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.particles.system", "ParticleSystem", "Direct3D11", SubCategory = "", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        public ParticleReader This(
        [Order(3)] out float timeStep,
        ParticleSystemProperties properties,
        [Default(true)]bool enabled,
        [DataCollector] IReadOnlyList<IParticleEmitter> emitters,
        [DataCollector] IReadOnlyList<IParticleBehaviour> behaviours,
        [DataCollector] IReadOnlyList<ParticleBehaviourWithSelection> selectionBehaviours,
        [DataCollector] IReadOnlyList<IParticleCollider> colliders,
        IParticleIntegrator customIntegrator,
        [Default(1f)]float speed,
        [Default(false)]bool FixedTimeStep,
        [Default(0.0166f)] float deltaTime,
        [Default(true)] bool integrate,
        [Default(true)] bool enableEmitters,
        [BoolBehaviour(BoolBehaviour.Bang)]bool reset,
        bool enableBehaviours = true
        )
        {
            properties = properties ?? defaultProperties;
            
            var stepSize = FixedTimeStep ? deltaTime : (float)flareContext.Elapsed.TotalSeconds;
            stepSize *= speed;
            timeStep = stepSize;

            if (particleSystem != null)
            {
                // Compares all eight values that ParticleSystemProp sets, including the whole
                // attribute flag set, against the copy the running system holds. Any difference
                // disposes the system, and the block below builds a new one with the new layout
                // and sizes.
                if (properties.Count != particleSystem.Properties.Count ||
                    properties.Attributes != particleSystem.Properties.Attributes ||
                    properties.GpuCounter != particleSystem.Properties.GpuCounter ||
                    properties.EmitOnResetOnly != particleSystem.Properties.EmitOnResetOnly ||
                    properties.StopEmitWhenFull != particleSystem.Properties.StopEmitWhenFull ||
                    properties.SpatialStructure != particleSystem.Properties.SpatialStructure ||
                    properties.EmitLast != particleSystem.Properties.EmitLast ||
                    properties.MaxNeighbours != particleSystem.Properties.MaxNeighbours
                    )
                {
                    particleSystem.Dispose();
                    particleSystem = null;
                }
            }

            if (particleSystem == null)
            {
                // Passes a clone because ParticleSystemProp fills and returns the same object on
                // every call. Keeping a separate copy means the comparison above sees later edits
                // instead of matching the caller's object against itself.
                particleSystem = new ParticleSystem(graphicsDevice, properties.Clone(), counterShaders, intergratorShaders, selectionShaders, initializerShaders);
                // Resets a fresh system at once and restarts its frame index, the same as the
                // reset input does.
                particleSystem.Reset(graphicsDevice.GraphicsContext);
                currentFrameIndex = -1;
            }

            // Runs after any rebuild, so with reset set a new system is reset a second time; the
            // index ends at -1 either way.
            if(reset)
            {
                particleSystem.Reset(graphicsDevice.GraphicsContext);
                currentFrameIndex = -1;
            }

            // When disabled, nothing is simulated and the frame index stays put, but the reader
            // still receives this call's step size.
            if (enabled)
            {               
                // Only the emitter list is swapped out; behaviours, colliders, selection
                // behaviours and integration still run.
                emitters = enableEmitters ? emitters : emptyEmitter;
                
                particleSystem.Apply(graphicsDevice.GraphicsContext, emitters, behaviours, colliders, selectionBehaviours, customIntegrator, stepSize, integrate, enableBehaviours);
                
                currentFrameIndex++;
            }

            particleSystem.DefaultReader.FrameIndex = currentFrameIndex;
            particleSystem.DefaultReader.LastStepSize = stepSize;

            return particleSystem.DefaultReader;
        }
    }

      /// <summary>
      /// Builds properties for ParticleSystemNode. The single props instance is filled in place and
      /// returned on every call, so anything holding it sees later edits.
      /// </summary>
      [ServiceImporter]
    public class ParticleSystemProp
    {
        ParticleSystemProperties props = new ParticleSystemProperties();

        public ParticleSystemProp()
        {

        }

        [Metadata("flt.library.graphics.direct3d11.particles.systemproperties", "ParticleProperties", "Direct3D11", SubCategory = "", Author = "nodeauthor", Help = "")]
        [Operator(false)]
        public ParticleSystemProperties This(
            int maxParticles = 65536,
            int maxNeighbours = 96,
            bool emitOnResetOnly = false,
            bool stopEmitWhenFull = false,
            bool emitLast = true,
            bool useGpuCounter = false,
            SpatialStructureKind spatialStructure = SpatialStructureKind.None,
            bool enableColor = false,
            bool enableInitialPosition = false,
            bool enableAge = false,
            bool enableSize = false,
            bool enableNormals = false,
            bool enableTexCoords = false,
            bool enableTargetPosition = false,
            bool enableEmitterID = false,
            bool enableCollisitonData = false,
            bool enableMass = false,
            bool enableCustom = false,
            bool enableFlex = false,
            bool enableFlexNeighbours = false
        
            )
        {
            // Position, velocity and force are always present, and each enable flag ORs in more.
            // Example: enableAge with enableFlex adds Age plus the five Flex_ density, smooth
            // position and aniso flags.
            var attrs = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Force;

            if (enableColor) attrs = attrs | ParticleAttribute.Color;
            if (enableInitialPosition) attrs = attrs | ParticleAttribute.InitialPosition;
            if (enableAge) attrs = attrs | ParticleAttribute.Age;
            if (enableSize) attrs = attrs | ParticleAttribute.Size;
            if (enableNormals) attrs = attrs | ParticleAttribute.Normals;
            if (enableTexCoords) attrs = attrs | ParticleAttribute.TexCoords;
            if (enableTargetPosition) attrs = attrs | ParticleAttribute.TargetPosition;
            if (enableEmitterID) attrs = attrs | ParticleAttribute.EmitterID;
            if (enableCollisitonData) attrs = attrs | ParticleAttribute.CollisionData;
            if (enableMass) attrs = attrs | ParticleAttribute.Mass;
            if (enableCustom) attrs = attrs | ParticleAttribute.Custom;
            if (enableFlex)
            {
                attrs = attrs | ParticleAttribute.Flex_Density;
                attrs = attrs | ParticleAttribute.Flex_Smooth_Position;
                attrs = attrs | ParticleAttribute.Flex_Aniso1;
                attrs = attrs | ParticleAttribute.Flex_Aniso2;
                attrs = attrs | ParticleAttribute.Flex_Aniso3;
            }
            // Adds the four neighbour-related flags, independent of enableFlex.
            if (enableFlexNeighbours)
            {
                attrs = attrs | ParticleAttribute.Flex_Neighbour;
                attrs = attrs | ParticleAttribute.Flex_Neighbour_Count;
                attrs = attrs | ParticleAttribute.Flex_Neighbour_Api_To_Int;
                attrs = attrs | ParticleAttribute.Flex_Neighbour_Int_To_Api;
            }

            // maxParticles becomes Count, one of the values the system node compares when deciding
            // whether to rebuild.
            props.Count = maxParticles;
            props.MaxNeighbours = maxNeighbours;
            props.Attributes = attrs;
            props.EmitOnResetOnly = emitOnResetOnly;
            props.StopEmitWhenFull = stopEmitWhenFull;
            props.SpatialStructure = spatialStructure;
            props.EmitLast = emitLast;
            props.GpuCounter = useGpuCounter;

            return props;
        }
    }

}
