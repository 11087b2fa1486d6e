/*
 * Runs a compute-shader geometry modifier whose shader is assembled from a host shader and the
 * connected sub-shaders. AssignContainer binds the node to its container and hooks sub-object
 * events. Connecting or disconnecting a displacer, direction or operator sub-shader, or a
 * WantRecompile from one, rebuilds the effect through CompileShader. Modify fires PreModify, then,
 * if a compiled shader exists and the node is enabled, dispatches indirectly over vertices or
 * indices. Last, it fires PostModify and hands the geometry to child modifiers through the
 * modifier handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using EvveTo.Modules.SubShaders;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using SharpDX.Direct3D;

namespace SeldaVik.Patches.DX11
{
    public abstract class AbstractComputeModifierNode : ISceneGraphNodeInstance, IComputeModifierObject
    {   
        /// <summary>
        /// One slot per sub-shader type; a connection request is refused while its slot is filled.
        /// No shader is built without a displacer.
        /// </summary>
        protected ISubShader subdisplacer;
        protected ISubShader suboperator;
        protected ISubShader subdirection;

        /// <summary>
        /// Asked first on every connection request and applied to the geometry at the end of every
        /// Modify.
        /// </summary>
        protected ComputeModifierHandler modifierhandler;
        #region Node Properties 
        protected INodeParameter<bool> enabled;
        #endregion Node Properties
        #region AbstractMembers
        
        protected abstract string ShaderHostName
        { 
            get;
        }

        /// <summary>
        /// When false, direction sub-shaders are refused at connection request; AllowOperator does
        /// the same for operators.
        /// </summary>
        protected abstract bool AllowDirection
        {
            get;
        }

        protected abstract bool AllowOperator
        {
            get;
        }

        /// <summary>
        /// For example, a ShaderHostName of "displace" gives "modifiers.compute.displace"; the same
        /// path fetches the host code and names the built effect.
        /// </summary>
        string ShaderHostPath
        {
            get
            {
                return "modifiers.compute." + ShaderHostName;
            }
        }
        string GetHostCode()
        {
            return SeldaVik.DX11.ShaderManager.Instance.GetShaderHostCode(ShaderHostPath);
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
        /// Called in Modify after shader stages are cleared and before sub-shader values and the
        /// pass are applied; subclasses bind geometry buffers to ShaderInstance here.
        /// </summary>
        protected abstract void PrepareShader(IComputeGeometryObject geometry);

        protected abstract bool PerVertex
        {
            get;
        }
        #endregion

        #region Properties
        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }
        protected RenderContext RenderContext
        {
            get;
            private set;
        }
        /// <summary>
        /// Null until a displacer is connected and the assembled effect compiles, and reset on
        /// every recompile. A non-null value therefore means subdisplacer is set, which Modify
        /// relies on.
        /// </summary>
        protected EffectInstance ShaderInstance
        {
            get;
            private set;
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
        /// <summary>
        /// Must run before Modify: it sets Container and RenderContext, creates the handler and the
        /// Enabled parameter that Modify reads, and hooks the sink events that drive compilation.
        /// No shader is compiled here.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {

            Container = container;
            Container.BindInterface<IComputeModifierObject>(this);

            RenderContext = container.RenderContext;
            modifierhandler = new ComputeModifierHandler(container,true);
            Container.AddHandler<ISubShader>(true);
            Container.Sink.SubObjectConnectionRequest += new SubObjectRequestDelegate(Sink_SubObjectConnectionRequest);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            enabled = container.PresetEnabledToggle();

            Initialized();

        }
        #region SubObjects
        bool Sink_SubObjectConnectionRequest(object instance)
        {
            // The modifier handler is asked first, so an object it accepts skips the sub-shader
            // checks below.
            if (modifierhandler.SubObjectConnectionRequest(instance))
                return true;
            if (instance is ISubShader)
            {
                ISubShader shd = instance as ISubShader;
                // A sub-shader is accepted only into an empty slot of its type, and direction and
                // operator also need their Allow flag. Any other object is refused.
                if (shd.SubShaderType == eSubShaderObjectType.Displacer)
                    return subdisplacer == null;
                if (shd.SubShaderType == eSubShaderObjectType.Direction)
                    return AllowDirection && subdirection == null;
                if (shd.SubShaderType == eSubShaderObjectType.Operator)
                    return AllowOperator && suboperator == null;
            }
            return false;
        }

        

        

        /// <summary>
        /// Clears the slot for the sub-shader's type and unhooks its WantRecompile handler before
        /// rebuilding. Losing the displacer leaves ShaderInstance null. The subclass hook runs for
        /// every disconnected object.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShader)
            {
                ISubShader shd = instance as ISubShader;
                if (shd.SubShaderType == eSubShaderObjectType.Displacer)
                {
                    if (subdisplacer != null)
                    {
                        subdisplacer.WantRecompile -= new EventHandler(SubShader_WantRecompile);
                    }
                    subdisplacer = null;
                }
                if (shd.SubShaderType == eSubShaderObjectType.Direction)
                {
                    if (subdirection != null)
                    {
                        subdirection.WantRecompile -= new EventHandler(SubShader_WantRecompile);
                    }
                    subdirection = null;
                }
                if (shd.SubShaderType == eSubShaderObjectType.Operator)
                {
                    if (suboperator != null)
                    {
                        suboperator.WantRecompile -= new EventHandler(SubShader_WantRecompile);
                    }
                    suboperator = null;
                }
                CompileShader();
            }
            OnSubObjectDisconnect(instance);
        }

        void SubShader_WantRecompile(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// Fills the slot for the sub-shader's type, subscribes to its WantRecompile event and
        /// recompiles; the subclass hook runs for every connected object.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShader)
            {
                ISubShader shd = instance as ISubShader;
                if (shd.SubShaderType == eSubShaderObjectType.Displacer)
                {
                    subdisplacer = shd;
                    subdisplacer.WantRecompile += new EventHandler(SubShader_WantRecompile);
                }
                if (shd.SubShaderType == eSubShaderObjectType.Direction)
                {
                    subdirection = shd;
                    subdirection.WantRecompile += new EventHandler(SubShader_WantRecompile);
                }
                if (shd.SubShaderType == eSubShaderObjectType.Operator)
                {
                    suboperator = shd;
                    suboperator.WantRecompile += new EventHandler(SubShader_WantRecompile);
                }
                CompileShader();
            }
            OnSubObjectConnect(instance);
        }

        /// <summary>
        /// The previous effect is disposed first, so a missing displacer or a failed compile leaves
        /// ShaderInstance null rather than holding the old effect.
        /// </summary>
        void CompileShader()
        {
            if (ShaderInstance != null)
            {
                ShaderInstance.Dispose();
                ShaderInstance = null;
            }
            if (subdisplacer != null)
            {
                List<ShaderMacro> m = new List<ShaderMacro>();
                string basecode = GetHostCode();
                // Base code of displacer, direction and operator is joined in that order and
                // replaces the sub-shader include. Defines are gathered in the same order,
                // followed by USE_OPERATOR and USE_DIRECTION when present.
                string parsecode = "";
                if (subdisplacer != null)
                {
                    parsecode += subdisplacer.BaseCode;
                    m.AddRange(subdisplacer.Defines);
                }
                if (subdirection != null)
                {
                    parsecode += subdirection.BaseCode;
                    m.AddRange(subdirection.Defines);
                }
                if (suboperator != null)
                {
                    parsecode += suboperator.BaseCode;
                    m.AddRange(suboperator.Defines);
                }
                basecode = basecode.Replace("#include <subshaders.fxh>", parsecode);

                if (suboperator != null)
                {
                    m.Add(new ShaderMacro("USE_OPERATOR", "1"));
                    // Each include becomes one call line; for example, an operator FunctionName of
                    // "clampit" gives "dispamount = clampit(dispamount);".
                    basecode = basecode.Replace("#include <operator.fxh>", "dispamount = "+ suboperator.FunctionName +"(dispamount);");
                }

                if (subdirection != null)
                {
                    m.Add(new ShaderMacro("USE_DIRECTION","1"));
                    basecode = basecode.Replace("#include <direction.fxh>", "p = " + subdirection.FunctionName + "(p,n,dispamount);");
                }

                // For example, a displacer FunctionName of "noise" gives "dispamount =
                // noise(p,iv);".
                basecode = basecode.Replace("#include <dispfunction.fxh>", "dispamount = " + subdisplacer.FunctionName + "(p,iv);");

                // Built under the node's id with the assembled code and macros; if it does not
                // compile, ShaderInstance stays null and Modify passes the geometry through.
                var fx = SeldaVik.DX11.ShaderManager.Instance.GetHostShader(Container.NodeId,ShaderHostPath, basecode, m.ToArray());
                if (fx.IsCompiled)
                {
                    ShaderInstance = new EffectInstance(RenderContext.Device, fx);
                }
            }
        }

#endregion
#region IDisposable Members
        public void Dispose()
        {

        }
        #endregion
        #endregion
        #region IComputeModifier Members
        protected virtual void OnAfterModify(IComputeGeometryObject parent)
        {

        }

        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            if (PreModify != null)
                PreModify(this, parent);

            // Without a compiled shader the geometry goes through PostModify and on to the child
            // modifiers unmodified, as when disabled.
            if (ShaderInstance != null && enabled.Value)
            {
                // Stages are cleared before the subclass binds buffers, and sub-shader values are
                // set on the effect before pass 0 is applied and dispatched.
                RenderContext.ClearShaderStages();
                PrepareShader(parent);
                subdisplacer.UpdateProperties();
                subdisplacer.Apply(ShaderInstance);
                if (subdirection != null)
                {
                    subdirection.UpdateProperties();
                    subdirection.Apply(ShaderInstance);
                }
                if (suboperator != null)
                {
                    suboperator.UpdateProperties();
                    suboperator.Apply(ShaderInstance);
                }
                ShaderInstance.ApplyPass(RenderContext, 0);
                if (PerVertex)
                {
                    // Thread group counts are read from the dispatcher's argument buffer at byte
                    // offset 0, so no counts come from the CPU side.
                    RenderContext.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);
                }
                else
                {
                    RenderContext.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                }
                // Runs right after the dispatch and before OnAfterModify, PostModify and the child
                // modifiers.
                RenderContext.CleanUpCS();

                OnAfterModify(parent);

                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent,this, settings);

            }

        }
        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;

#endregion

    }
}
