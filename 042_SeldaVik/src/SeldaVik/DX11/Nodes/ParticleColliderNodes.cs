/*
 * Scene-graph nodes that provide particle colliders. A generic base creates the Enabled parameter,
 * lets the subclass build its collider, and then binds that collider to the container. The box,
 * plane, plane-normal and sphere nodes copy their parameters into the collider's properties inside
 * an UpdateProperties callback that returns the enabled state. Two field colliders implement
 * IParticleColliderObject themselves and run a compute pass over every emitted particle with the
 * supplied collision buffer bound for writing. One takes its shader from a connected distance
 * function. The other takes it from a sub-shader host whose compiled effect arrives through an
 * event and can be saved as byte code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

using SharpDX;
using SharpDX.Direct3D11;

using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using EvveTo;

using EvveTo.Particles;
using SeldaVik.Patches.DX11;

using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.Nodes
{
    #region Base

    /// <summary>
    /// Subclasses must create Collider inside InitializeCollider, because AssignContainer binds
    /// Collider right after that call. The enabled parameter already exists when InitializeCollider
    /// runs, so callbacks created there can read it.
    /// </summary>
    public abstract class AbstractParticleColliderNode<T>: ISceneGraphNodeInstance where T : IParticleColliderObject
    {
        /// <summary>
        /// This is created by AssignContainer with a default of true, so it is null until the node
        /// is attached.
        /// </summary>
        protected INodeParameter<bool> enabled;

        protected abstract void InitializeCollider(RenderDevice device);

        protected SeldaVik.API.DX11.ISceneGraphNodeContainer Container { get; private set; }
        protected T Collider { get; set; }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            this.Container = container;
            enabled = container.CreateParameter("Enabled", true);
            InitializeCollider(container.RenderDevice);
            Container.BindInterface<IParticleColliderObject>(Collider);
        }

        #endregion

    }

    #endregion

    #region Particle Colliders

    [SceneGraphNode(Name = "BoxCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.box")]
    public class BoxColliderNode : AbstractParticleColliderNode<BoxCollider>
    {

        private INodeParameter<bool> inside;

        /// <summary>
        /// Holds the transform objects currently connected to the sink, in connection order.
        /// </summary>
        private List<ITransformObject> transforms = new List<ITransformObject>();

        protected override void InitializeCollider(RenderDevice device)
        {
            this.Collider = new BoxCollider();
            this.Collider.Initialize(device, ShaderManager.Instance);

            inside = Container.CreateParameter("Inside", false);

            Container.AddHandler<IRenderableControllerObject>(true);

            // These handlers keep the transforms list in step with the sink. Connected
            // ITransformObject instances are appended and disconnected ones removed, while other
            // object types are ignored.
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);

            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            
            // Parameter values and connections are read each time the callback runs rather than
            // being cached, so changes made since the last call are picked up.
            Collider.UpdateProperties = () =>
            {

                var properties = Collider.Properties;

                Collider.Properties.Inside = inside.Value;



                // With no transform connected, the box uses the identity matrix. With several,
                // only the first in connection order counts: connecting A and then B uses A until
                // A is disconnected, and then B.
                if (transforms.Count == 0)
                {
                    properties.Transform = Matrix.Identity;
                }
                else
                {
                    properties.Transform = transforms.Select(t=>t.Matrix).First();
                }
                

                properties.Enabled = enabled.Value;

                // The return value mirrors the Enabled parameter.
                return enabled.Value;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ITransformObject)
            {
                // List.Remove drops only the first matching entry and does nothing if the instance
                // is not in the list.
                transforms.Remove(instance as ITransformObject);
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is ITransformObject)
            {
                // Connecting the same instance twice adds it twice, so a single disconnect leaves
                // one copy behind.
                transforms.Add(instance as ITransformObject);
            }
        }
    }

    /// <summary>
    /// Only a Y value is exposed here, whereas the PN collider below takes a full normal and W.
    /// </summary>
    [SceneGraphNode(Name = "PlaneCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.plane")]
    public class PlaneColliderNode : AbstractParticleColliderNode<PlaneCollider>
    {
        private INodeParameter<float> y;

        protected override void InitializeCollider(RenderDevice device)
        {
            this.Collider = new PlaneCollider();
            this.Collider.Initialize(device, ShaderManager.Instance);

            y = Container.CreateParameter("Y", 0f);

            Collider.UpdateProperties = () =>
            {
                var properties = Collider.Properties;

                properties.Y = y.Value;

                properties.Enabled = enabled.Value;

                return enabled.Value;
            };
        }
    }

    [SceneGraphNode(Name="PNCollider", Category="Particles",SubCategory="Colliders",SystemName="flt.dx11.sg.particles.coll.pn")]
    public class PlaneNormalColliderNode : AbstractParticleColliderNode<PlaneNormalCollider>
    {
        private INodeParameter<Vector3> normal;
        private INodeParameter<float> w;

        protected override void InitializeCollider(RenderDevice device)
        {
            this.Collider = new PlaneNormalCollider();
            this.Collider.Initialize(device, ShaderManager.Instance);

            // The defaults give a plane with normal +Y and W 0. The normal is passed on exactly as
            // entered, with no normalisation in this node.
            normal = Container.CreateParameter("Normal", Vector3.UnitY);
            w = Container.CreateParameter("W", 0f);

            Collider.UpdateProperties = () =>
            {
                var properties = Collider.Properties;

                properties.Normal = normal.Value;
                properties.W = w.Value;

                properties.Enabled = enabled.Value;

                return enabled.Value;
            };
        }
    }
    #endregion

    /// <summary>
    /// This node implements the collider interface directly rather than using the base class. It
    /// binds itself, reports the Field collider type and does its work in a compute pass instead of
    /// a properties update.
    /// </summary>
    [SceneGraphNode(Name = "Collider", Category = "Particles", SubCategory = "Colliders", SystemName= "flt.dx11.sg.particles.coll.funcfield")]
    public class FunctionColliderNode : ISceneGraphNodeInstance,IParticleColliderObject
    {
        private SeldaVik.API.DX11.ISceneGraphNodeContainer container;
        private INodeParameter<bool> enabled;

        #region Distance Function Builder Logic

            
        /// <summary>
        /// Turns the connected distance function into a shader. Apply skips the pass while
        /// ShaderInstance is null.
        /// </summary>
        SingleFunctionHandler<DistanceFunctionBuilder> builder;
            
        #endregion

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {

            this.container = container;

            this.container.BindInterface<IParticleColliderObject>(this);


            #region Distance Function Code

            enabled = container.PresetEnabledToggle();

            builder = new SingleFunctionHandler<DistanceFunctionBuilder>();

            // The Collider compute shader's include line is replaced by the connected function's
            // name, so the shader calls that function directly.
            builder.Initialize(container, 
                "particles.compute.colliders.Collider",
                (code,func)=>code.Replace("#include <distancefunction.fxh>", func.FunctionName));

            #endregion

        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IParticleColliderObject Members

        public eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Field; }
        }

        public void Apply(FeralTic.DX11.RenderContext context, EvveTo.Particles.ParticleSystem particles, DX11StructuredBuffer collisionbuffer)
        {
            // A disabled node leaves the collision buffer untouched.
            if (!enabled.Value) return;

            if (builder.ShaderInstance != null)
            {
                var shader = builder.ShaderInstance;

                // Positions and velocities are bound through shader views, and only the collision
                // buffer gets an unordered view.
                shader.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
                shader.SetBySemantic("VELOCITYBUFFER", particles.VelocityBuffer.ShaderView);
                shader.SetBySemantic("RWCOLLISIONBUFFER", collisionbuffer.UnorderedView);
                shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
                shader.SetBySemantic("DELTATIME", particles.DeltaTime);

                // This runs after the particle bindings and before ApplyPass, so whatever it sets
                // on the shader is in place when the pass is applied.
                builder.Apply();
                
                
                // Integer division rounded up, so for example 130 particles give 3 groups
                // (192 threads). Fewer than 64 particles still dispatch one group.
                var threadgroups = (particles.EmittedCount + 63) / 64;

                shader.ApplyPass(container.RenderContext, 0);
                container.RenderContext.Context.Dispatch(threadgroups, 1, 1);
                container.RenderContext.CleanUpCS();
            }
        }

        #endregion

        #region IParticleEffectObject Members


        public Func<bool> UpdateProperties
        {
            get;
            set;
        }

        #endregion

        #region IDxResource Members

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {
        }

        #endregion

    }



    /// <summary>
    /// Runs the same collider pass as the function collider, but its shader comes from a sub-shader
    /// host. That shader can be saved and restored as byte code through
    /// IBinaryPersistableNodeInstance.
    /// </summary>
    [SceneGraphNode(Name = "ProceduralCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.procfield")]
    public class ProceduralColliderNode : ISceneGraphNodeInstance, IParticleColliderObject, IBinaryPersistableNodeInstance
    {
        SeldaVik.API.DX11.ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;

        #region Distance Function Code

        /// <summary>
        /// The host is created together with the node. Initialize in AssignContainer ties it to the
        /// container and the template, and compiled effects come back through ShaderCompiled.
        /// </summary>
        SubShaderHost subShaderHost = new SubShaderHost();

        #endregion



        #region ISceneGraphNodeInstance Members

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {

            this.container = container;

            this.container.BindInterface<IParticleColliderObject>(this);

            enabled = container.PresetEnabledToggle();

            // Defaults to on. Apply uses it to choose between the Process and ProcessNormal
            // techniques.
            this.fieldnormals = this.container.CreateParameter("Field Normals", true);

            subShaderHost.Initialize(container,
                "particles.compute.colliders.ProceduralCollider",
                "DistanceField_Template.fx",
                "field",
                false
                );

            subShaderHost.ShaderCompiled += new SubShaderCompiledDelegate(subShaderHost_ShaderCompiled);

        }

        /// <summary>
        /// Holds the latest effect from ShaderCompiled. It stays null until the first compile, and
        /// Apply does nothing while it is null.
        /// </summary>
        EffectInstance shader;

        void subShaderHost_ShaderCompiled(EffectInstance instance)
        {
            shader = instance;
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region IParticleColliderObject Members

        public eParticleColliderType ColliderType
        {
            get { return eParticleColliderType.Field; }
        }

        private INodeParameter<bool> fieldnormals;

        public void Apply(FeralTic.DX11.RenderContext context, EvveTo.Particles.ParticleSystem particles, DX11StructuredBuffer collisionbuffer)
        {
            if (!enabled.Value) return;

            // The pass needs both a compiled shader and a connected sub-shader. After a
            // disconnect, the last compiled shader is kept but not run.
            if (shader != null && subShaderHost.IsConnected)
            {



                if (fieldnormals.Value)
                {
                    shader.SelectTechnique("Process");
                }
                else
                {
                    shader.SelectTechnique("ProcessNormal");
                }



                shader.SetBySemantic("POSITIONBUFFER", particles.PositionBuffer.ShaderView);
                shader.SetBySemantic("VELOCITYBUFFER", particles.VelocityBuffer.ShaderView);
                shader.SetBySemantic("RWCOLLISIONBUFFER", collisionbuffer.UnorderedView);
                shader.SetBySemantic("PARTICLECOUNT", particles.EmittedCount);
                shader.SetBySemantic("DELTATIME", particles.DeltaTime);
                
                

                // Called after the particle bindings and before ApplyPass, so anything the host
                // sets on the shader reaches this pass.
                subShaderHost.Apply();

                // Division rounded up, the same as the function collider. Any remainder below 64
                // particles gets its own group.
                var threadgroups = (particles.EmittedCount + 63) / 64;

                shader.ApplyPass(container.RenderContext, 0);
                container.RenderContext.Context.Dispatch(threadgroups, 1, 1);
                container.RenderContext.CleanUpCS();
            }
        }

        #endregion

        #region IParticleEffectObject Members


        public Func<bool> UpdateProperties
        {
            get;
            set;
        }

        #endregion

        #region IDxResource Members

        public void Initialize(RenderDevice device, IShaderManager shaderManager)
        {
        }

        #endregion

        public byte[] PersistObject
        {
            get
            {
                // This needs subShaderHost to hold a compiled effect when the node is saved.
                return subShaderHost.Effect.ByteCode;
            }
        }

        public void LoadObject(byte[] data)
        {
            // Saved byte code is only bound in Performance app mode. In any other mode the data
            // passed in is ignored here.
            if (container.Context.AppMode == eAppMode.Performance)
            {
                subShaderHost.BindShader(data);
            }
        }
    }

    #region Similar to Item Colliders

    [SceneGraphNode(Name = "SphereCollider", Category = "Particles", SubCategory = "Colliders", SystemName = "flt.dx11.sg.particles.coll.sphere")]
    public class SphereColliderNode : AbstractParticleColliderNode<SphereCollider>
    {
        private INodeParameter<Vector3> pos;
        /// <summary>
        /// Defaults to 0.1, the same default that the radius query node uses.
        /// </summary>
        private INodeParameter<float> rad;

        protected override void InitializeCollider(RenderDevice device)
        {
            this.Collider = new SphereCollider();
            this.Collider.Initialize(device, ShaderManager.Instance);

            pos = Container.CreateParameter("Position", Vector3.Zero);

            rad = Container.CreateParameter("Radius", 0.1f);

            // The callback copies Center and Radius from the parameters, and its return value
            // carries the enabled state.
            Collider.UpdateProperties = () =>
            {

                var properties = Collider.Properties;

                properties.Center = pos.Value;
                properties.Radius = rad.Value;

                return enabled.Value;
            };
        }
    }

    #endregion

}
