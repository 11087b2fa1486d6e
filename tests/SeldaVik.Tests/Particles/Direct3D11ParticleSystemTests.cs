using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Library.Graphics.Direct3D11.Particles;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Xunit;
using Zio.FileSystems;

namespace SeldaVik.Tests.Particles
{
    /// <summary>
    /// Parts 023 and 039 (the newer stack's particle system and its operators) on the
    /// device stand-in.
    /// </summary>
    public class Direct3D11ParticleSystemTests
    {
        /// <summary>
        /// Compiles the particle shaders from the program's data folder (the device's own base
        /// shaders by name) and records the paths asked for.
        /// </summary>
        sealed class ParticleShaderBuilder : IShaderByteCodeBuilder
        {
            public readonly List<string> Compiled = new List<string>();
            readonly ShaderBuilder dataFolder;

            public ParticleShaderBuilder()
            {
                var disk = new PhysicalFileSystem();
                var data = new SubFileSystem(disk, disk.ConvertPathFromInternal(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(ParticleShaderBuilder).Assembly.Location), "data")));
                dataFolder = new ShaderBuilder(new ShaderDataStore(data), new ShaderIncludeHandler(new MemoryFileSystem()));
            }

            public ShaderByteCode GetByteCode(ShaderDescriptor d)
            {
                if (!d.Path.StartsWith("/fx/particles/"))
                    return new Direct3D11DeviceReadbackTests.NamedByteCodeBuilder().GetByteCode(d);
                Compiled.Add(d.Path.Replace("//", "/") + "|" + d.EntryPoint);
                return dataFolder.GetByteCode(d);
            }

            public string ResolveShaderPath(ShaderDescriptor d) => d.Path;
        }

        /// <summary>Records how the system hands it the particles each time it runs.</summary>
        sealed class RecordingBehaviour : IParticleBehaviour
        {
            public readonly List<string> Calls = new List<string>();
            public bool Enabled => true;
            public string Name => "Recording";
            public ParticleBehaviourKind Kind => ParticleBehaviourKind.PreIntegrate;
            public BindingRequirements? BindingRequirements { get; set; }

            public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext)
            {
                Calls.Add(behaviourContext.ApplyOnSelection + " " + behaviourContext.StartReadSlot + " " + behaviourContext.StartWriteSlot);
            }
        }

        /// <summary>Counts the times the integrator hands it the particles.</summary>
        sealed class RecordingCollider : IParticleCollider
        {
            public int Calls;
            public bool Enabled { get; set; }
            public string Name => "Recording";

            public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext)
            {
                Calls++;
            }
        }

        static ParticleReader Step(ParticleSystemNode system, ParticleSystemProperties properties, IParticleEmitter[] emitters,
            IParticleBehaviour[] behaviours, ParticleBehaviourWithSelection[] selectionBehaviours, IParticleCollider[] colliders)
        {
            return system.This(out float timeStep, properties, true, emitters, behaviours, selectionBehaviours, colliders, null,
                1f, true, 0.02f, true, true, false);
        }

        /// <summary>
        /// The particle system node with a shape emitter, a constant force and a plane
        /// collider: N particles emitted, buffers sized from the system's count, and the emitter,
        /// behaviour, collider and integrator shaders compiled from their paths.
        /// </summary>
        [Fact]
        public void SystemEmitsWithABehaviourAndAColliderIntoBuffersOfItsParticleCount()
        {
            var builder = new ParticleShaderBuilder();
            var device = Direct3D11DeviceReadbackTests.CreateDevice(builder);
            using (var system = new ParticleSystemNode(null, device))
            using (var shape = new ShapeEmitter(device))
            using (var force = new ConstantForceBehaviour(device))
            using (var plane = new PlaneColliderNode(device))
            {
                var properties = new ParticleSystemProp().This(maxParticles: 1000, enableAge: true, enableColor: true);
                var emitter = shape.This(Matrix.Identity, rate: EmitterRate.PerFrame, emitCount: 300, maxElementCount: 1024);
                var behaviour = force.This(true, new Vector3(0, -1, 0));
                var collider = plane.This(true, new Plane(Vector3.UnitY, 0));

                var reader = Step(system, properties, new[] { emitter }, new[] { behaviour }, new ParticleBehaviourWithSelection[0], new[] { collider });

                Assert.Equal(300u, reader.GetEmitData(device.GraphicsContext).EmitCount);
                Assert.Equal(1000, reader.GetReadView(ParticleAttribute.Position).ElementCount);
                Assert.Equal(1000, reader.GetReadView(ParticleAttribute.Color).ElementCount);
                Assert.False(reader.HasAttribute(ParticleAttribute.Mass));
                Assert.Contains("/fx/particles/emitters/BufferEmitter.fx|CS", builder.Compiled);
                Assert.Contains("/fx/particles/behaviours/force/ConstantForce.fx|CS", builder.Compiled);
                Assert.Contains("/fx/particles/colliders/PlaneCollider.fx|CS", builder.Compiled);
                Assert.Contains("/fx/particles/ParticleSystemMain.fx|CS_Integrate_Collider", builder.Compiled);
                Assert.Contains("/fx/particles/initializers/ResetAge.fx|CS", builder.Compiled);
            }
        }

        /// <summary>
        /// A multi-shape emitter with no location buffer (the node's default) emits nothing
        /// instead of failing the step.
        /// </summary>
        [Fact]
        public void MultiShapeEmitterWithoutLocationsEmitsNothing()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice(new ParticleShaderBuilder());
            using (var system = new ParticleSystemNode(null, device))
            using (var shapes = new MultiShapeEmitter(device))
            {
                var properties = new ParticleSystemProp().This(maxParticles: 1000);
                var emitter = shapes.This(Matrix.Identity, emitCount: 300, maxElementCount: 1024);

                var reader = Step(system, properties, new[] { emitter }, new IParticleBehaviour[0], new ParticleBehaviourWithSelection[0], new IParticleCollider[0]);

                Assert.Equal(0u, reader.GetEmitData(device.GraphicsContext).EmitCount);
            }
        }

        /// <summary>
        /// A reset drops the frames recorded before it with their buffer: the frame recorded on
        /// the reset is the only one.
        /// </summary>
        [Fact]
        public void RecorderResetDropsTheFramesRecordedBefore()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice(new ParticleShaderBuilder());
            using (var system = new ParticleSystemNode(null, device))
            using (var shape = new ShapeEmitter(device))
            using (var recorder = new ParticleRecorder(device))
            {
                var properties = new ParticleSystemProp().This(maxParticles: 1000);
                var emitter = shape.This(Matrix.Identity, rate: EmitterRate.PerFrame, emitCount: 300, maxElementCount: 1024);
                var reader = Step(system, properties, new[] { emitter }, new IParticleBehaviour[0], new ParticleBehaviourWithSelection[0], new IParticleCollider[0]);
                reader.FrameIndex = 1;

                recorder.This(reader, out _, 0, false);
                recorder.This(reader, out int recorded, 0, true);

                Assert.Equal(1, recorded);
            }
        }

        /// <summary>
        /// The count stops at the system's particle count while the write offset wraps round it;
        /// a new frame starts where the offset stands.
        /// </summary>
        [Fact]
        public void EmitCountStopsAtTheParticleCountWhileTheOffsetWraps()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var counter = new CpuParticleCountManager(device, 100))
            {
                counter.ResetCounter(device.GraphicsContext);
                counter.HandleStaticResult(device.GraphicsContext, 70);
                counter.HandleStaticResult(device.GraphicsContext, 70);
                var full = counter.GetEmitData(device.GraphicsContext);
                counter.ResetFrame(device.GraphicsContext);
                var next = counter.GetEmitData(device.GraphicsContext);

                Assert.Equal(100u, full.EmitCount);
                Assert.Equal(40u, full.EmitOffset);
                Assert.True(counter.IsFull);
                Assert.Equal(0u, next.ThisFrameCount);
                Assert.Equal(40u, next.ThisFrameStartOffset);
            }
        }

        /// <summary>
        /// A selector's behaviours run on its selection and the global ones on every particle,
        /// each after the attributes it asked for are bound (its first free slots); a behaviour
        /// asking for an attribute the system lacks doesn't run, nor does a disabled collider.
        /// </summary>
        [Fact]
        public void BehavioursRunOnTheirSelectionAfterTheirBindingsAndOnlyWhenTheSystemHasThem()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var system = new ParticleSystemNode(null, device))
            using (var sphere = new WithinSphere(device))
            {
                var properties = new ParticleSystemProp().This(maxParticles: 256, enableAge: true);
                var global = new RecordingBehaviour { BindingRequirements = new BindingRequirements(ParticleAttribute.Position | ParticleAttribute.Age, ParticleAttribute.Force, true) };
                var needsMass = new RecordingBehaviour { BindingRequirements = BindingRequirements.ReadOnly(ParticleAttribute.Mass, true) };
                var selected = new RecordingBehaviour();
                sphere.Enabled = true;
                var selection = new ParticleBehaviourWithSelection { Selection = sphere, Behaviours = new[] { selected } };
                var enabledCollider = new RecordingCollider { Enabled = true };
                var disabledCollider = new RecordingCollider();

                Step(system, properties, new IParticleEmitter[0], new IParticleBehaviour[] { global, needsMass }, new[] { selection }, new IParticleCollider[] { enabledCollider, disabledCollider });

                Assert.Equal(new[] { "False 2 1" }, global.Calls);
                Assert.Empty(needsMass.Calls);
                Assert.Equal(new[] { "True 0 0" }, selected.Calls);
                Assert.Equal(1, enabledCollider.Calls);
                Assert.Equal(0, disabledCollider.Calls);
            }
        }

        /// <summary>
        /// Springs on a selection run at the strand resolution asked for, not only the first one.
        /// </summary>
        [Fact]
        public void SpringsOnASelectionRunAtAnyStrandResolution()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var system = new ParticleSystemNode(null, device))
            using (var sphere = new WithinSphere(device))
            using (var springs = new StrandSpringForceBehaviour(device))
            {
                var properties = new ParticleSystemProp().This(maxParticles: 256);
                sphere.Enabled = true;
                var behaviour = springs.This(true, Vector3.One, resolution: SpringShaders.Resolutions.Eight);
                var selection = new ParticleBehaviourWithSelection { Selection = sphere, Behaviours = new[] { behaviour } };

                Assert.NotNull(Step(system, properties, new IParticleEmitter[0], new IParticleBehaviour[0], new[] { selection }, new IParticleCollider[0]));
            }
        }

        /// <summary>
        /// Every shader the particle collections name compiles from the program's data folder, in
        /// every macro variant its field asks for.
        /// </summary>
        [Fact]
        public void ParticleShadersCompileFromTheProgramDataFolderInEveryVariant()
        {
            var builder = new ParticleShaderBuilder();
            var fields = typeof(ParticleSystem).Assembly.GetTypes()
                .Where(t => t.Namespace == typeof(ParticleSystem).Namespace)
                .SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public))
                .Where(f => f.GetCustomAttributes(typeof(ShaderDescriptorAttribute), false).Length > 0)
                .ToList();

            foreach (var field in fields)
            {
                var a = (ShaderDescriptorAttribute)field.GetCustomAttributes(typeof(ShaderDescriptorAttribute), false)[0];
                var attributes = field.GetCustomAttributes(false).Cast<System.Attribute>().ToArray();
                foreach (var macros in ShaderPermutationGenerator.Generate(attributes))
                    Assert.NotNull(builder.GetByteCode(new ShaderDescriptor(a.Path, a.ByteCodeType, a.EntryPoint, macros)).Data);
            }
            Assert.True(fields.Count > 100);
        }
    }
}
