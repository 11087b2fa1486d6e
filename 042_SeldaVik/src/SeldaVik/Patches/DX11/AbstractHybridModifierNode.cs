/*
 * Base class for compute modifiers that run a tessellation-pipeline shader over an upstream
 * compute geometry in place and then pass the result on through ComputeModifierHandler.
 * AssignContainer wires the container, the enabled toggle and the shader at "modifiers.hybrid."
 * plus ShaderName, and then calls Initialized. Modify binds the geometry as a three-point patch
 * list and calls the PrepareShader hook. It draws with the position, normal and index-write
 * buffers bound as UAVs, then calls EndShader. The PreModify and PostModify events bracket the
 * work.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Patches.DX11
{
    public abstract class AbstractHybridModifierNode:ISceneGraphNodeInstance,IComputeModifierObject
    {
        /// <summary>
        /// Receives the geometry through Apply at the end of every Modify that gets past the shader
        /// check, whether or not the node is enabled.
        /// </summary>
        protected ComputeModifierHandler modifierhandler;
        protected INodeParameter<bool> enabled;



        /// <summary>
        /// PreModify fires on every Modify call, even when ShaderInstance is null. PostModify fires
        /// only when that check passes.
        /// </summary>
        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;


        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }

        protected abstract void PrepareShader(IComputeGeometryObject geometry);
        protected abstract void EndShader(IComputeGeometryObject geometry);

        protected RenderDevice RenderDevice
        {
            get;
            private set;
        }

        protected RenderContext RenderContext
        {
            get;
            private set;
        }

        protected EffectInstance ShaderInstance
        {
            get;
            set;
        }

        public virtual bool IsInPlace
        {
            get { return true; }
        }

        protected abstract string ShaderName
        {
            get;
        }


        /// <summary>
        /// For example, ShaderName "ComputeTesselator" gives "modifiers.hybrid.ComputeTesselator".
        /// </summary>
        protected string ShaderPath
        {
            get
            {
                return "modifiers.hybrid." + this.ShaderName;
            }
        }


        private EffectInstance GetShader()
        {
            return new EffectInstance(this.RenderDevice, ShaderManager.Instance.GetShader(ShaderPath));
        }

        protected virtual void Initialized()
        {

        }



        protected virtual void OnSubObjectConnect(object instance)
        {

        }
        protected virtual void OnSubObjectDisconnect(object instance)
        {

        }

        /// <summary>
        /// Initialized is called last, so subclasses can already use Container, RenderContext,
        /// RenderDevice and ShaderInstance there.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            this.Container.BindInterface<IComputeModifierObject>(this);
            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;
            this.modifierhandler = new ComputeModifierHandler(container,true);
            this.Container.AddHandler<IComputeModifierObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected+=Sink_SubObjectDisconnected;
            this.enabled = this.Container.PresetEnabledToggle();
            this.ShaderInstance = this.GetShader();
            this.Initialized();
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            this.OnSubObjectDisconnect(instance);
        }

        void Sink_SubObjectConnected(object instance)
        {
            this.OnSubObjectConnect(instance);
        }

        public void Dispose()
        {

        }

        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            if (this.PreModify != null) this.PreModify(this, parent);
            // With no shader instance the method returns here, so PostModify is not raised and the
            // handler never receives the geometry.
            if (this.ShaderInstance == null) return;

            if (this.enabled.Value)
            {
                // Clears pipeline state left by earlier passes before the geometry is bound.
                this.RenderContext.ClearPipelineStages();
                parent.Geometry.CopyIndices(this.RenderContext);
                parent.Geometry.GenerateDrawCall(this.RenderContext, 1);
                // Each triangle is bound as a three-control-point patch, so the effect's
                // tessellation stages receive it.
                parent.Geometry.Bind(this.RenderContext, PrimitiveTopology.PatchListWith3ControlPoints);

                this.PrepareShader(parent);

                this.ShaderInstance.ApplyPass(this.RenderContext, 0);
                // UAVs are bound from slot 1. The initial counts of 0 reset the counters of the
                // position and index-write buffers, and -1 keeps the normals buffer's current
                // counter.
                this.RenderContext.Context.OutputMerger.SetUnorderedAccessViews(1,
                    new UnorderedAccessView[] { 
                                parent.Geometry.Vertices.PositionBuffer.UnorderedView,
                                parent.Geometry.Vertices.NormalsBuffer.UnorderedView,
                                parent.Geometry.Indices.IndexWriteBuffer.UnorderedView
                    },
                    new int[] { 0, -1, 0 });
                parent.Geometry.Draw(this.RenderContext);
                // Restores the render targets that the UAV binding replaced on the output merger.
                this.RenderContext.RenderTargetStack.Apply();
                // EndShader runs after the draw has written the buffers and before PostModify and
                // the handler see the result.
                this.EndShader(parent);
                if (this.PostModify != null) this.PostModify(this, parent);
                this.modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                if (this.PostModify != null) this.PostModify(this, parent);
                this.modifierhandler.Apply(parent, this, settings);
            }
        }




    }
}
