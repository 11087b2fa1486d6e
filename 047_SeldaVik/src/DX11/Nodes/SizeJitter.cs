/*
 * Defines the scene-graph nodes that add particle behaviours. Most are empty subclasses of
 * ParticleBehaviourNode whose two type arguments pick the behaviour and its properties type. The
 * other nodes build their behaviour in InitializeBehaviour and track connected inputs (textures,
 * transforms, buffers), either through GenericHandler or through the sink's connect and disconnect
 * events. They then install an UpdateProperties delegate that copies those inputs into the
 * behaviour and returns a flag, which is false when a required input is missing. LibraryFieldNode
 * implements IParticleBehaviourObject itself: it compiles a force-field shader through a function
 * handler, recompiles when the selector state flips, and dispatches a compute pass that
 * accumulates forces.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Core.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using SharpDX;
using SharpDX.Direct3D;

using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using EvveTo.Particles;
using EvveTo;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// These bodies are empty on purpose, so everything these nodes do comes from the generic base;
    /// the second type argument is the properties type the base works with.
    /// </summary>
    [SceneGraphNode(Name = "SizeJitter", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sizejitter")]
    public class SizeJitterNode : ParticleBehaviourNode<SizeJitter, SizeJitter.SizeJitterProperties>
    {
    
    }

    [SceneGraphNode(Name = "AgeGrow", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.agegrow")]
    public class AgeGrowNode : ParticleBehaviourNode<ParticleAgeGrow, ParticleAgeGrow.ParticleAgeGrowProperties>
    {

    }

    [SceneGraphNode(Name = "SpringOrigin", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.springorigin")]
    public class SpringOriginNode : ParticleBehaviourNode<SpringOrigin, SpringOrigin.SpringOriginProperties>
    {

    }

    [SceneGraphNode(Name = "StrandSpring", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.strandspring")]
    public class StrandSpringNode : ParticleBehaviourNode<StrandSpring, StrandSpring.Props>
    {

    }

    /// <summary>
    /// StrandSpring4 and StrandSpring8 reuse StrandSpring.Props, so all three strand nodes share
    /// one properties layout.
    /// </summary>
    [SceneGraphNode(Name = "StrandSpring4", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.strandspring4")]
    public class StrandSpringNode4 : ParticleBehaviourNode<StrandSpring4, StrandSpring.Props>
    {

    }

    [SceneGraphNode(Name = "StrandSpring8", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.strandspring8")]
    public class StrandSpringNode8 : ParticleBehaviourNode<StrandSpring8, StrandSpring.Props>
    {

    }

    /// <summary>
    /// The properties type here is the nested SpringOriginProperties of SpringPair, not the one on
    /// SpringOrigin.
    /// </summary>
    [SceneGraphNode(Name = "SpringPair", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.springpair")]
    public class SpringPairNode : ParticleBehaviourNode<SpringPair, SpringPair.SpringOriginProperties>
    {

    }

    [SceneGraphNode(Name = "CollideColor", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.collidecolor")]
    public class CollideColorNode : ParticleBehaviourNode<CollideColorizer, CollideColorizer.Props>
    {

    }

    [SceneGraphNode(Name = "SphereConstraint", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sphereconstraint")]
    public class SphereConstraintNode : ParticleBehaviourNode<SphereConstraint, SphereConstraint.Props>
    {

    }

    [SceneGraphNode(Name = "ResetForce", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.forcereset")]
    public class ForceResetNode : ParticleBehaviourNode<ResetForce, ResetForce.Props>
    {

    }

    [SceneGraphNode(Name = "ForceByAge", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.forcebyage")]
    public class ForceByAgeNode : ParticleBehaviourNode<ForceByAge, ForceByAge.Props>
    {

    }

    [SceneGraphNode(Name = "TextureTarget", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.texturetarget")]
    public class TextureTargetNode : AbstractParticleBehaviourNode<TextureTarget>
    {
        /// <summary>
        /// Optional transform input; when nothing is connected the delegate falls back to the
        /// identity matrix.
        /// </summary>
        GenericHandler<ITransformObject> transform;
        /// <summary>
        /// Required texture input; without it the delegate reports false.
        /// </summary>
        GenericHandler<IResourceObject> texture;
        /// <summary>
        /// Creates the behaviour, attaches both handlers to the container, exposes the behaviour's
        /// Properties through the container, and sets the per-update delegate.
        /// </summary>
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new TextureTarget();
            this.Behaviour.Initialize(device, EffectManager.Instance);
            transform = new GenericHandler<ITransformObject>(this.Container);
            texture = new GenericHandler<IResourceObject>(this.Container);

            this.Container.RegisterProperties(Behaviour.Properties);
            this.Behaviour.UpdateProperties = new Func<bool>(()=>
                {
                    // With no texture connected, the delegate returns false before any property is
                    // touched, so earlier values stay in Properties.
                    if(!texture.HasInterface) return false;
                    // The connected object is asked to update before its Resource is read.
                    texture.Interface.Update(null, null);
                    // This is a direct cast, so a connected resource that is not an IDxTexture2D
                    // throws InvalidCastException here.
                    Behaviour.Properties.Texture = (FeralTic.DX11.IDxTexture2D)texture.Interface.Resource;
                    Behaviour.Properties.WorldTransform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity;

                    // Enabled is not set in this delegate; it comes from the registered
                    // properties.
                    return Behaviour.Properties.Enabled;
                });
        }

    }

    [SceneGraphNode(Name = "Field2d", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.field2d")]
    public class Field2dNode : AbstractParticleBehaviourNode<Field2d>
    {
        /// <summary>
        /// The default is (1, 1), and the value is copied into the behaviour on every update.
        /// </summary>
        INodeParameter<Vector2> strength;
        /// <summary>
        /// This field and the next are set only by the sink events below and are null while nothing
        /// of that type is connected.
        /// </summary>
        IResourceObject fieldtexture;
        ITransformObject fieldtransform;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new Field2d();
            this.Behaviour.Initialize(device, EffectManager.Instance);

            // Only handlers are added here; the connected objects themselves are captured through
            // the SubObjectConnected and SubObjectDisconnected events.
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.strength = this.Container.CreateParameter("Strength", new Vector2(1.0f, 1.0f));
            this.Behaviour.UpdateProperties = new Func<bool>(() =>
                        {
                            // A missing field texture makes the delegate return false, and
                            // Strength and FieldTransform are then left at their last values.
                            if (fieldtexture == null) return false;
                            fieldtexture.Update(null, null);
                            // This cast throws if the resource is not a 2D texture.
                            Behaviour.Properties.FieldTexture = (FeralTic.DX11.IDxTexture2D)fieldtexture.Resource;
                            Behaviour.Properties.Strength = strength.Value;
                            Behaviour.Properties.FieldTransform = fieldtransform != null ? fieldtransform.Matrix : Matrix.Identity;

                            return Behaviour.Properties.Enabled;
                        });
        }

        /// <summary>
        /// The two type tests are independent, so one object that implements both interfaces fills
        /// both fields.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = instance as ITransformObject;
            if (instance is IResourceObject) fieldtexture = instance as IResourceObject;
        }

        /// <summary>
        /// This clears the field for the matching type without checking that the disconnected
        /// instance is the one stored.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = null;
            if (instance is IResourceObject) fieldtexture = null;
        }
    }

    [SceneGraphNode(Name = "Field3d", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.field3d")]
    public class Field3dNode : AbstractParticleBehaviourNode<Field3d>
    {


        /// <summary>
        /// Unlike Field2d, this node has its own Enabled parameter that overwrites
        /// Properties.Enabled on every update.
        /// </summary>
        INodeParameter<bool> enabled;
        INodeParameter<Vector3> strength;
        IResourceObject fieldtexture;
        ITransformObject fieldtransform;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new Field3d();
            this.Behaviour.Initialize(device, EffectManager.Instance);

            this.Container.AddHandler<IResourceObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            enabled = this.Container.CreateParameter("Enabled", true);
            // The default strength is (1, 1, 1).
            strength = Container.CreateParameter("Strength", new Vector3(1.0f, 1.0f, 1.0f));
            this.Behaviour.UpdateProperties = new Func<bool>(() =>
                        {
                            // The texture check runs first, so with no texture the enabled
                            // parameter is not copied and the result is false.
                            if (fieldtexture == null) return false;
                            fieldtexture.Update(null, null);
                            // Requires an IDxTexture3D; a 2D resource fails this cast.
                            Behaviour.Properties.FieldTexture = (FeralTic.DX11.IDxTexture3D)fieldtexture.Resource;
                            Behaviour.Properties.Strength = strength.Value;
                            Behaviour.Properties.FieldTransform = fieldtransform != null ? fieldtransform.Matrix : Matrix.Identity;

                            // Because this assignment comes last, the parameter decides the return
                            // value whatever Properties.Enabled held before.
                            Behaviour.Properties.Enabled = enabled.Value;
                            return Behaviour.Properties.Enabled;
                        });
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = instance as ITransformObject;
            if (instance is IResourceObject) fieldtexture = instance as IResourceObject;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = null;
            if (instance is IResourceObject) fieldtexture = null;
        }
    }

    [SceneGraphNode(Name = "ForceField", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.funcfield")]
    public class LibraryFieldNode : ISceneGraphNodeInstance, IParticleBehaviourObject
    {
        /// <summary>
        /// Holds the HasSelector value seen last. Because it starts false, a first Apply without a
        /// selector issues no compile request, and ShaderInstance then depends only on what the
        /// builder already holds.
        /// </summary>
        bool oldContext = false;

        ISceneGraphNodeContainer container;
        SingleFunctionHandler<ForceFieldFunctionBuilder> builder;
        INodeParameter<bool> enabled;
        /// <summary>
        /// Sets the node up when the container is assigned. It binds this instance as the behaviour
        /// interface, adds an enable toggle that defaults to true, and points the builder at the
        /// named shader with a rewrite step.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IParticleBehaviourObject>(this);
            this.enabled = container.PresetEnabledToggle(true);
            builder = new SingleFunctionHandler<ForceFieldFunctionBuilder>();
            builder.Initialize(container,
                "particles.compute.behaviours.Field",
                (code, func) => code.Replace("#include <forcefunction.fxh>", func.FunctionName));
        }

        public void Dispose() { }

        /// <summary>
        /// This node always reports ForceAccumulator.
        /// </summary>
        public BehaviourMode Mode { get { return BehaviourMode.ForceAccumulator; } }
        /// <summary>
        /// Runs once per call: it recompiles on a selector change, binds the buffers, applies the
        /// pass, then dispatches and clears the compute state.
        /// </summary>
        public void Apply(FeralTic.DX11.RenderContext context, ParticleBehaviourContext particles)
        {
            if (!enabled.Value) return;
            if (particles.HasSelector != oldContext)
            {
                // With a selector, the shader is compiled with PARTICLE_USE_SELECTION defined as
                // 1; without one, it is recompiled with no macros.
                if (particles.HasSelector) builder.CompileRequest(new ShaderMacro("PARTICLE_USE_SELECTION", "1"));
                else builder.CompileRequest(new ShaderMacro[0]);
                // Recorded after the request, so the next call recompiles only if HasSelector
                // flips again.
                oldContext = particles.HasSelector;
            }

            // Until a compiled instance exists, the call does nothing.
            if (builder.ShaderInstance == null) return;

            var eff = builder.ShaderInstance;

            particles.ApplyCountBuffer(eff);

            // Velocity is bound for reading and Force for writing, so the pass adds into the force
            // buffer rather than moving particles directly.
            particles.BindForRead(eff, ParticleAttribute.Velocity);
            particles.BindForWrite(eff, ParticleAttribute.Force);

            eff.SelectTechnique("ApplyAccumulate");
            // The delta time is passed to the shader through its semantic each call.
            eff.SetBySemantic("DELTATIME", particles.DeltaTime);

            // The builder's own values are applied before the pass, so they are in place when
            // ApplyPass runs.
            builder.Apply();

            // The pass is applied on the container's render context, while the dispatch below uses
            // the context passed in.
            eff.ApplyPass(container.RenderContext, 0);

            particles.DispatchAll(context);
            // The compute stage is reset after dispatching, so bindings do not carry over to the
            // next behaviour.
            container.RenderContext.CleanUpCS();
        }

        /// <summary>
        /// Left empty because all setup happens in AssignContainer.
        /// </summary>
        public void Initialize(FeralTic.DX11.RenderDevice device, IEffectManager shaderManager) { }

        /// <summary>
        /// A plain auto-property; this class never assigns or reads it.
        /// </summary>
        public Func<bool> UpdateProperties
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the byte code of the builder's current effect; LoadBinaryData below is the
        /// reverse step.
        /// </summary>
        public byte[] BinaryData
        {
            get {
                return builder.Effect.ByteCode;
            }
        }

        /// <summary>
        /// Rebuilds an effect from byte code and hands it to the builder.
        /// </summary>
        public void LoadBinaryData(byte[] data)
        {
            var eff = FeralTic.DX11.DX11Effect.LoadFromByteCode(data);
            builder.AssingEffect(eff);
        }

    }

    [SceneGraphNode(Name = "KinematicMiscID", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.kinematicmiscid")]
    public class KinematicMiscIDNode : AbstractParticleBehaviourNode<KinematicMiscID>
    {
        INodeParameter<bool> enabled;
        INodeParameter<float> strength;

        /// <summary>
        /// The optional position source whose buffer becomes the morph target.
        /// </summary>
        GenericHandler<IInstancedPositionBuffer> positionHandler;
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new KinematicMiscID();
            this.Behaviour.Initialize(device, EffectManager.Instance);
            this.positionHandler = new GenericHandler<IInstancedPositionBuffer>(Container);

            // Off by default; the amount parameter is named with a lowercase "amount", unlike
            // Kinematic's "Amount".
            enabled = this.Container.CreateParameter("Enabled", false);
            strength = this.Container.CreateParameter("amount", 1.0f);
            this.Behaviour.UpdateProperties = new Func<bool>(() =>
                        {
                            // Without a position source, MorphBuffer keeps whatever it held
                            // before.
                            if (positionHandler.HasInterface)
                            {
                                positionHandler.Interface.Update(null, null);
                                Behaviour.Properties.MorphBuffer = positionHandler.Interface.PositionBuffer;
                            }
                            Behaviour.Properties.Enabled = enabled.Value;
                            Behaviour.Properties.Amount = strength.Value;

                            // True only when the node is enabled and a position source is
                            // connected, so a missing source disables it even though Enabled is
                            // true.
                            return Behaviour.Properties.Enabled && positionHandler.HasInterface;
                        });
        }

    }

    [SceneGraphNode(Name = "Kinematic", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.kinematic")]
    public class KinematicNode : AbstractParticleBehaviourNode<Kinematic>
    {
        INodeParameter<bool> enabled;
        INodeParameter<float> strength;
        ITransformObject fieldtransform;
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new Kinematic();
            this.Behaviour.Initialize(device, EffectManager.Instance);

            // No resource handler is added here; only transforms are captured, through the sink
            // events.
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Off by default, like KinematicMiscID.
            enabled = this.Container.CreateParameter("Enabled", false);
            strength = this.Container.CreateParameter("Amount", 1.0f);
            this.Behaviour.UpdateProperties = new Func<bool>(() =>
            {
                Behaviour.Properties.Enabled = enabled.Value;
                Behaviour.Properties.Amount = strength.Value;
                // Without a connected transform, the identity matrix is used.
                Behaviour.Properties.Transform = fieldtransform != null ? fieldtransform.Matrix : Matrix.Identity;

                return Behaviour.Properties.Enabled;
            });
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = instance as ITransformObject;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject) fieldtransform = null;
        }
    }

    [SceneGraphNode(Name = "SizeBuffer", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sizebuffer")]
    public class ParticleSizeBufferNode : AbstractParticleBehaviourNode<SizeBuffer>
    {
        /// <summary>
        /// Set by the sink events; null while no resource is connected.
        /// </summary>
        IResourceObject buffer;
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Behaviour = new SizeBuffer();
            this.Behaviour.Initialize(device, EffectManager.Instance);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.Container.RegisterProperties(Behaviour.Properties);
            this.Behaviour.UpdateProperties = new Func<bool>(() =>
                        {
                            if (buffer != null)
                            {
                                buffer.Update(null, null);
                                // The buffer goes to Behaviour.NewSizeBuffer rather than
                                // Properties, and a resource that is not a DX11StructuredBuffer
                                // throws on this cast.
                                Behaviour.NewSizeBuffer = (DX11StructuredBuffer)buffer.Resource;
                                // Enabled comes from the registered properties, and false is
                                // returned whenever no buffer is connected.
                                return Behaviour.Properties.Enabled;
                            }
                            else return false;
                        });
        }

        void Sink_SubObjectConnected(object instance)
        {
            // Any IResourceObject replaces the stored buffer, so the most recent connection wins.
            if (instance is IResourceObject) buffer = instance as IResourceObject;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject) buffer = null;
        }
    }
}
