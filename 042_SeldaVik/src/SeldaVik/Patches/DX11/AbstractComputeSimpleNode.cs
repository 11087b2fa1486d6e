/*
 * Runs a compute shader loaded by path over geometry as a scene-graph modifier, leaving per-pass
 * binding and cleanup to subclasses. AssignContainer wires the node to its container and creates
 * the Enabled parameter, plus an Iterations parameter for iterative nodes. It loads the shader
 * unless a subclass supplies its own. When enabled, Modify runs PrepareModify once and then
 * repeats bind, dispatch, cleanup and EndShader for each iteration. It then fires PostModify and
 * passes the geometry to child modifiers.
 */
using System;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using EvveTo.Modules.SubShaders;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Resources;
using SeldaVik.API;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Patches.DX11
{
    public abstract class AbstractComputeSimpleNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        protected ComputeModifierHandler modifierhandler;
        #region Node Properties 
        protected INodeParameter<bool> enabled;
        /// <summary>
        /// Created only when Iterative is true, and Modify reads it only under the same condition.
        /// </summary>
        INodeParameter<int> iter;
        #endregion Node Properties
        #region AbstractMembers

        protected abstract string ShaderName
        {
            get;
        }

        /// <summary>
        /// When true, Modify neither applies the pass nor dispatches; each iteration runs only
        /// PrepareShader, CleanUpCS and EndShader.
        /// </summary>
        protected virtual bool AutoDispatch
        {
            get
            {
                return false;
            }
        }
        protected string ShaderPath 
        {
            get 
            {
                return "modifiers.compute." + ShaderName;
            }
        }
        EffectInstance GetShader()
        {
            return new EffectInstance(RenderDevice,SeldaVik.DX11.ShaderManager.Instance.GetShader(ShaderPath));
        }

        protected string GetHostCode()
        {
            return SeldaVik.DX11.ShaderManager.Instance.GetShaderHostCode(ShaderPath);
        }

        protected abstract bool Iterative
        {
            get;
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
        protected abstract void PrepareShader(IComputeGeometryObject geometry);
        protected abstract void EndShader(IComputeGeometryObject geometry);
        protected virtual void PrepareModify(RenderContext context,StructuredGeometry geom)
        {

        }

        protected abstract bool PerVertex
        {
            get;            
        }
        /// <summary>
        /// When true, no shader is loaded in AssignContainer, and the subclass must set
        /// ShaderInstance; otherwise Modify stops after PreModify.
        /// </summary>
        protected virtual bool CustomShader
        {
            get
            {
                return false;
            }
        }
        #endregion
        #region Properties
        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }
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
            get
            {
                return true;
            }
        }

        #endregion
        #region SceneGraphNodeInstance
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IComputeModifierObject>(this);
            RenderContext = container.RenderContext;
            RenderDevice = container.RenderDevice;

            modifierhandler = new ComputeModifierHandler(container,true);

            Container.AddHandler<IComputeModifierObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            if (Iterative)
            {
                // Defaults to one pass. Its limit allows 0, which skips the pass loop while
                // PostModify and the child modifiers still run.
                iter = container.CreateParameter("Iterations", 1).SetLimit(0,int.MaxValue);
            }

            enabled = container.PresetEnabledToggle();


            // Placed after RenderDevice is set, since GetShader needs it to create the effect
            // instance.
            if (!CustomShader)
                ShaderInstance = GetShader();

            Initialized();
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            OnSubObjectDisconnect(instance);
        }

        void Sink_SubObjectConnected(object instance)
        {
            OnSubObjectConnect(instance);
        }

        public void Dispose()
        {

        }
        #endregion
        #region IComputeModifier Members
        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            if (PreModify != null)
                PreModify(this, parent);

            // Without a shader the call ends here, so neither PostModify nor the child modifiers
            // run, unlike the disabled case.
            if (ShaderInstance == null)
                return;

            if (enabled.Value)
            {
                RenderContext.ClearShaderStages();
                PrepareModify(RenderContext, parent.Geometry);
                // For example, Iterations 3 gives three rounds of PrepareShader, dispatch,
                // CleanUpCS and EndShader; non-iterative nodes run once.
                int it = Iterative ? iter.Value : 1;
                for (int i = 0; i < it; i++)
                {

                    PrepareShader(parent);
                    if (!AutoDispatch)
                    {

                        ShaderInstance.ApplyPass(RenderContext, 0);
                        if (PerVertex)
                        {
                            RenderContext.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);
                        }
                        else
                        {
                            RenderContext.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                        }
                    }
                    // EndShader runs only after this pass's compute stage has been cleaned up.
                    RenderContext.CleanUpCS();
                    EndShader(parent);
                }

                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent, this, settings);
            }
            
        }
        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;
        #endregion

    }
}
