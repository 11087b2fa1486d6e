/*
 * Abstract geometry modifier that runs a parent geometry through a generated shader and captures
 * the output with stream output into its own vertex buffer. Sub shaders connect through the
 * container sink: a displacer is required, while direction and operator sub shaders are accepted
 * only when the subclass allows them. Every connection change or recompile request rebuilds the
 * effect by splicing the sub shader code into a host shader template. Modify then binds the parent
 * geometry, draws it into the stream-out buffer, and replaces the parent's geometry with the
 * result before forwarding to any chained modifier. The Max Elements parameter sizes the buffer,
 * and changing it marks the buffer for lazy recreation.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

using EvveTo;
using EvveTo.Modules.SubShaders;
using RasterizerState = SharpDX.Direct3D11.RasterizerState;

namespace SeldaVik.Patches.DX11
{
    public abstract class StreamOutAutoV2ModifierNode : ISceneGraphNodeInstance, IModifierObject
    {
        /// <summary>
        /// Set when Max Elements changes; the next Modify then drops the buffer and result geometry
        /// so they are rebuilt at the new size.
        /// </summary>
        private bool invalidate = true;


        /// <summary>
        /// Number of vertices the stream-out buffer is sized for; default 20000.
        /// </summary>
        private INodeParameter<int> pcount;

        /// <summary>
        /// Holds one sub shader per slot type; a slot stays null until a matching sub shader
        /// connects.
        /// </summary>
        protected ISubShader subdisplacer;
        protected ISubShader suboperator;
        protected ISubShader subdirection;
        /// <summary>
        /// Downstream modifier that receives the parent after this node has replaced its geometry.
        /// </summary>
        protected IModifierObject submodifier;

        /// <summary>
        /// Passed by reference to ValidateLayout on each Modify, which may update it to match the
        /// shader pass signature.
        /// </summary>
        protected InputLayout layout;

        /// <summary>
        /// Result geometry and its buffer; vbo is the same buffer assigned to resultgeom, so both
        /// are reset together.
        /// </summary>
        protected IDxGeometry resultgeom;
        protected SharpDX.Direct3D11.Buffer vbo;

        protected abstract string ShaderHostName { get; }
        protected abstract bool AllowDirection { get; }
        protected abstract bool AllowOperator { get; }


        // interface
        private ISceneGraphNodeContainer container;
        private RenderContext renderContext;
        private EffectInstance shaderInstance;


        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value;}
        }

        protected RenderContext RenderContext
        {
            get { return renderContext; }
            private set { renderContext = value; }
        }

        protected EffectInstance ShaderInstance
        {
            get { return shaderInstance; }
            private set { shaderInstance = value; }
        }

        private string ShaderHostPath
        {
            // For example, a ShaderHostName of "Decimate" gives the path
            // "modifiers.auto.Decimate", used both to fetch the template and to request the
            // compiled host shader.
            get { return "modifiers.auto." + ShaderHostName; }
        }

        private string GetHostCode()
        {
            return ShaderManager.Instance.GetShaderHostCode(ShaderHostPath);
        }

        // hooks
        protected virtual void Initialized() { }
        /// <summary>
        /// Hooks that subclasses may override; the base class calls them after handling its own
        /// connection state.
        /// </summary>
        protected virtual void OnSubObjectConnect(object instance) { }
        protected virtual void OnSubObjectDisconnect(object instance) { }
        
        #region ISceneGraphNodeInstance

        /// <summary>
        /// The container must be stored before the interface binding and parameter creation below,
        /// and Initialized runs last so subclasses can create their own parameters through
        /// Container.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<IModifierObject>(this);
            this.RenderContext = container.RenderContext;
            

            this.Container.AddHandler<IModifierObject>(false);
            
            // Sub shader inputs and a downstream modifier input are registered; the request
            // handler below decides which connections are accepted.
            this.Container.AddHandler<ISubShader>(true);

            this.Container.Sink.SubObjectConnectionRequest += Sink_SubObjectConnectionRequest;
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;


            // Default capacity is 20000 elements; the handler only sets a flag, so the buffer is
            // rebuilt on the next Modify rather than immediately.
            this.pcount = this.Container.CreateParameter<int>("Max Elements", 20000);
            this.pcount.ValueChanged += new EventHandler(pcount_ValueChanged);

            this.Initialized();

        }

        /// <summary>
        /// Accepts any modifier, and a sub shader only when its slot is empty and, for direction
        /// and operator, when the subclass allows that type. A sub shader of any other type and
        /// every other object are refused.
        /// </summary>
        private bool Sink_SubObjectConnectionRequest(object instance)
        {
            if (instance is IModifierObject)
            {
                return true;
            }
            else if (instance is ISubShader)
            {
                ISubShader sh = (ISubShader)instance;

                if (sh.SubShaderType == eSubShaderObjectType.Displacer)
                {
                    return subdisplacer == null;
                }
                else if(sh.SubShaderType == eSubShaderObjectType.Direction)
                {
                    return AllowDirection && subdirection == null;
                }
                else if(sh.SubShaderType == eSubShaderObjectType.Operator)
                {
                    return AllowOperator && suboperator == null;
                }

            }

            return false;
        }

        /// <summary>
        /// Clears the slot matching the disconnected sub shader's type without comparing instances,
        /// unhooks its recompile event, and recompiles. If the displacer was removed, CompileShader
        /// leaves no shader instance and Modify does nothing.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IModifierObject)
            {
                submodifier = null;
            }
            if (instance is ISubShader)
            {
                ISubShader sh = (ISubShader)instance;

                if (sh.SubShaderType == eSubShaderObjectType.Displacer)
                {
                    if (subdisplacer != null)
                    {
                        subdisplacer.WantRecompile -= SubShader_WantRecompile;
                    }

                    subdisplacer = null;
                }
                if (sh.SubShaderType == eSubShaderObjectType.Direction)
                {
                    if (subdirection != null)
                    {
                        subdirection.WantRecompile -= SubShader_WantRecompile;
                    }

                    subdirection = null;
                }
                if (sh.SubShaderType == eSubShaderObjectType.Operator)
                {
                    if (suboperator != null)
                    {
                        suboperator.WantRecompile -= SubShader_WantRecompile;
                    }

                    suboperator = null;
                }
                this.CompileShader();
                
            }
            this.OnSubObjectDisconnect(instance);

        }

        /// <summary>
        /// Raised by a connected sub shader when its code changes, so the combined effect is
        /// rebuilt from the current slots.
        /// </summary>
        private void SubShader_WantRecompile(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        /// <summary>
        /// Stores the sub shader in the slot for its type and subscribes to its recompile event
        /// before compiling, so later code changes trigger a rebuild.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IModifierObject)
            {
                this.submodifier = (IModifierObject)instance;
            }
            if (instance is ISubShader)
            {
                ISubShader sh = (ISubShader)instance;

                if (sh.SubShaderType == eSubShaderObjectType.Displacer)
                {
                    this.subdisplacer = sh;
                    this.subdisplacer.WantRecompile += SubShader_WantRecompile;
                }
                if (sh.SubShaderType == eSubShaderObjectType.Direction)
                {
                    this.subdirection = sh;
                    this.subdirection.WantRecompile += SubShader_WantRecompile;

                }
                if (sh.SubShaderType == eSubShaderObjectType.Operator)
                {
                    this.suboperator = sh;
                    this.suboperator.WantRecompile += SubShader_WantRecompile;
                }
                this.CompileShader();
            }
           
            this.OnSubObjectConnect(instance);
        }


        /// <summary>
        /// Disposes the old instance first, so ShaderInstance stays null when there is no displacer
        /// or compilation fails.
        /// </summary>
        private void CompileShader()
        {
            if (shaderInstance != null)
            {
                shaderInstance.Dispose();
                shaderInstance = null;
            }

            if (subdisplacer != null)
            {
                List<SharpDX.Direct3D.ShaderMacro> macros = new List<SharpDX.Direct3D.ShaderMacro>();

                string hostCode = this.GetHostCode();
                // Sub shader code is concatenated in a fixed order: displacer, then direction,
                // then operator, with their defines collected in the same order.
                string subCode = "";
                // insert shader code            
                if (subdisplacer != null)
                {
                    
                    subCode += subdisplacer.BaseCode;
                    macros.AddRange(subdisplacer.Defines);
                }
                if (subdirection != null)
                {
                    subCode += subdirection.BaseCode;
                    
                    macros.AddRange(subdirection.Defines);
                }
                if (suboperator != null)
                {
                    subCode += suboperator.BaseCode;
                    macros.AddRange(suboperator.Defines);
                }

                // The template's subshaders include is replaced by the combined sub shader code.
                hostCode = hostCode.Replace("#include <subshaders.fxh>", subCode);


                if (suboperator != null)
                {
                    macros.Add(new SharpDX.Direct3D.ShaderMacro("USE_OPERATOR", "1"));
                    // For an operator function named f the placeholder becomes "dispamount =
                    // f(dispamount);", and USE_OPERATOR is defined to 1.
                    hostCode = hostCode.Replace("#include <operator.fxh>", "dispamount = " + suboperator.FunctionName + "(dispamount);");
                }

                if (subdirection != null)
                {
                    macros.Add(new SharpDX.Direct3D.ShaderMacro("USE_DIRECTION", "1"));
                    // For a direction function named g the placeholder becomes "p =
                    // g(p,n,dispamount);", which updates the position from the normal and
                    // displacement amount.
                    hostCode = hostCode.Replace("#include <direction.fxh>", "p = " + subdirection.FunctionName + "(p,n,dispamount);");
                }

                // The displacer call is always inserted, producing a dispamount from position p
                // and input vertex iv.
                hostCode = hostCode.Replace("#include <dispfunction.fxh>", "dispamount = " + subdisplacer.FunctionName + "(p,iv);");


                // The node id and host path are passed with the generated code and macros; an
                // effect that fails to compile leaves ShaderInstance null.
                DX11Effect result = ShaderManager.Instance.GetHostShader(this.Container.NodeId, this.ShaderHostPath, hostCode, macros.ToArray());
                if (result.IsCompiled)
                {
                    ShaderInstance = new EffectInstance (RenderContext.Device , result);
                }
            }

        }
        
        
        private void pcount_ValueChanged(object sender, EventArgs e)
        {
            this.invalidate = true;
        }


        public void Dispose()
        {
            
        }


        #endregion


        #region IModifier interface

        /// <summary>
        /// Prepares any resource based on the parent geometry
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        protected virtual IDxGeometry PrepareClone(IDxGeometry parent)
        {
            // The default uses the parent geometry as is; a subclass returning null skips
            // stream-out and only forwards to the downstream modifier.
            return parent;
        }

        /// <summary>
        /// Called with the parent geometry object; on success the parent's Geometry is replaced by
        /// this node's stream-out result before chaining.
        /// </summary>
        public void Modify(IGeometryObject parent, IModifierObject parentmodifier, SceneGraphSettings settings)
        {
            // Without a compiled shader the method returns at once, so a downstream modifier is
            // not called either.
            if (shaderInstance == null) return;

            IDxGeometry modgeom = null;


            // create target buffer
            if (this.invalidate)
            {
                if (this.vbo != null)
                {
                    this.vbo.Dispose();
                    this.vbo = null;
                }
                this.resultgeom = null;

                this.invalidate = false;
            }

            // Also reached on the first call and after invalidation: builds a triangle-list vertex
            // geometry whose buffer holds Max Elements Pos3Norm3Vertex vertices and is writeable
            // by stream output.
            if (this.resultgeom == null)
            {
                DX11VertexGeometry vg = new DX11VertexGeometry (this.RenderContext.Device);

                DX11VertexBuffer vb = DX11VertexBuffer.CreateWriteable(RenderContext.Device, pcount.Value, Pos3Norm3Vertex.VertexSize, eVertexBufferWriteMode.StreamOut);
                vg.VertexBuffer = vb.Buffer;
                this.vbo = vb.Buffer;
                // VerticesCount is the buffer capacity; the auto drawer assigned below is what
                // draws the geometry.
                vg.VerticesCount = pcount.Value;
                vg.Topology = SharpDX.Direct3D.PrimitiveTopology.TriangleList;
                vg.AssignDrawer(new DX11VertexAutoDrawer());

                vg.InputLayout = Pos3Norm3Vertex.Layout;
                vg.VertexSize = Pos3Norm3Vertex.VertexSize;
                this.resultgeom = vg;
            }

            // prepare
            modgeom = PrepareClone(parent.Geometry);


            // A null clone means nothing is drawn here; control passes straight to the downstream
            // modifier in the else branch.
            if (modgeom != null)
            {
                // modify geometry
                this.RenderContext.ClearShaderStages();
                // Shader stages are cleared before vbo is bound as stream-out target at offset 0,
                // so the draw below writes into it.
                this.RenderContext.Context.StreamOutput.SetTarget(vbo, 0);

                // Checks the parent's layout against the input signature of pass 0 and updates the
                // cached layout through the ref argument.
                parent.Geometry.ValidateLayout(this.ShaderInstance.GetPass(0).Description.Signature, ref layout);

                // Subclass variables are set first, then each connected sub shader refreshes and
                // applies its own values to the same instance.
                this.PrepareShader();
                // Only the displacer's UpdateProperties is null-checked; direction and operator
                // delegates are called directly.
                if (subdisplacer.UpdateProperties != null)
                {
                    subdisplacer.UpdateProperties();
                }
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

                // The clone is bound with the validated layout and drawn through pass 0, so its
                // output lands in vbo.
                modgeom.Bind (this.RenderContext, layout);
                this.ShaderInstance.ApplyPass(RenderContext, 0);

                modgeom.Draw (this.RenderContext);

                // Unbinds the stream-out target so the buffer is no longer bound for output once
                // it is used as result geometry.
                this.RenderContext.Context.StreamOutput.SetTargets(null);

                // Downstream modifiers and later drawing now see this node's output in place of
                // the original geometry.
                parent.Geometry = resultgeom;

                // if a modifier is connected, then forward
                if (this.submodifier != null)
                {
                    // Passes itself as parentmodifier so the next modifier receives the chain and
                    // the updated parent.
                    submodifier.Modify(parent, this, settings);
                }
            }
            else
            {
                if (submodifier != null)
                {
                    submodifier.Modify(parent, this, settings);
                }
            }
        }


        /// <summary>
        /// Implemented by each subclass to push its own parameter values into ShaderInstance before
        /// the sub shaders apply.
        /// </summary>
        protected abstract void PrepareShader();

        #endregion
    }
}
