/*
 * Fills a writeable structured buffer by running a user-edited compute shader, and offers that
 * buffer as the node's resource. AssignContainer creates the element count, stride and group size
 * parameters, allocates the buffer, and hooks the end-of-frame and editor-save events; count and
 * stride changes recreate the buffer. Saving or setting code recompiles through the shared script
 * manager, and PrepareShader then builds an effect instance and finds the variables tagged
 * OUTPUTBUFFER and OUTPUTELEMENTCOUNT. Update dispatches at most once per frame, and the updated
 * flag is cleared at frame end.
 */
using System;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Serialization;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Scripting;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(
        Name = "StructuredBuffer",
        Category = "Resources",
        SubCategory = "Scripts",
        SystemName = "flt.dx11.resource.structuredbuffer.scripts",
        Help = @"
Creates a buffer using a compute shader

Additional field usage: [Size] [Stride]

")]
    public class ComputeBufferNode :
        ISceneGraphNodeInstance,
        IResourceObject,
        IScriptNodeInstance
    {
        /// <summary>
        /// Holds the shader's exposed parameters; it is bound to the container in AssignContainer,
        /// re-linked to every new effect instance in PrepareShader, and applied in Update.
        /// </summary>
        private ShaderParameterCache shaderparams = new ShaderParameterCache();
        
        private INodeParameter<int> elementcount;
        private INodeParameter<int> elementstride;
        private INodeParameter<int> groupX;

        private ISceneGraphNodeContainer container;

        private DX11StructuredBuffer buffer;
        private EffectInstance instance;
        /// <summary>
        /// Output UAV found by the OUTPUTBUFFER semantic; while it is null, Update returns without
        /// dispatching, so a shader lacking that semantic never writes the buffer.
        /// </summary>
        private EffectUnorderedAccessViewVariable writeBufferVar;
        /// <summary>
        /// Optional; when present, it receives the buffer's element count on each dispatch.
        /// </summary>
        private EffectScalarVariable elementCountVar;
        private DX11Effect effect;

        /// <summary>
        /// Set after a dispatch and cleared by Context_OnEndFrame, which limits the compute pass to
        /// once per frame even if several parents call Update.
        /// </summary>
        private bool updated = false;

        private readonly ShaderScriptManager scriptManager;

       public ComputeBufferNode(ShaderScriptManager scriptManager)
        {
            this.scriptManager = scriptManager;
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IResourceObject>(this);
            container.Context.OnEndFrame += this.Context_OnEndFrame;
            this.shaderparams.SetContainer(this.container);
            elementcount = this.container.CreateParameter<int>("Element Count", 256);
            elementcount.ValueChanged += this.RebuildBuffer;
            elementstride = this.container.CreateParameter<int>("Element Stride", 4);
            elementstride.ValueChanged += this.RebuildBuffer;
            groupX = container.CreateParameter<int>("Group Size", 64);

            this.container.MarkAsDefault(this.elementcount);
            this.container.MarkAsDefault(this.elementstride);
            this.container.MarkAsDefault(this.groupX);
          
            // Allocates the initial buffer only after both parameters exist, since SetBuffer reads
            // their values.
            SetBuffer();

            this.scriptManager.ScriptEditor.OnSave += editor_OnSave;

        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void RebuildBuffer(object sender, EventArgs e)
        {
            SetBuffer();
        }
        /// <summary>
        /// Disposes any previous buffer before allocating, so Resource returns a new object after
        /// each count or stride change. Values are clamped: a count of 0 becomes 1 and a stride of
        /// 2 becomes 4, so the buffer always has at least one element of at least four bytes.
        /// </summary>
        private void SetBuffer()
        {
            if (this.buffer != null)
            {
                this.buffer.Dispose();
                this.buffer = null;
            }

            int count = Math.Max(1, this.elementcount.Value);
            int stride = Math.Max(4, this.elementstride.Value);
            this.buffer = DX11StructuredBuffer.CreateWriteable(
                this.container.RenderDevice, count, stride);

        }

        public void Dispose()
        {
            if (instance != null)
            {
                instance.Dispose();

            }
            if (this.buffer != null)
            {
                this.buffer.Dispose();
            }
        }

        /// <summary>
        /// Returns the current buffer, which SetBuffer replaces whenever a parameter changes, so
        /// callers should read it again each time rather than keep the reference.
        /// </summary>
        public IDxShaderResource Resource
        {
            get { return buffer; }
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        public event EventHandler OnCodeChanged;
        public bool LastCompileResult { get; private set; }
     
        public string Extension
        {
            get { return ".fx"; }
        }
        public string Code
        {
            get
            {
                return this.scriptManager.ScriptEditor.Code;
            }
            set
            {
                this.scriptManager.ScriptEditor.Code = value;
                CompileShader();
            }
        }


        public IScriptEditor Editor
        {
            get { return this.scriptManager.ScriptEditor; }
        }

        public void SetTemplateCode()
        {
            this.scriptManager.ScriptEditor.SetTemplate("BufferCompute.fx");
            CompileShader();
        }

        /// <summary>
        /// In embedded mode nothing is compiled, so instance stays null and Update never
        /// dispatches. Otherwise the effect from the script manager is prepared, and a failed
        /// compile leaves any earlier instance in place. OnCodeChanged fires only on success, while
        /// ScriptCompiled always reports the compile results.
        /// </summary>
        private void CompileShader()
        {
            if (this.container.Context.AppMode == AppMode.Embedded) return;

            scriptManager.CompileShader(container.Title.Value);

            this.effect = this.scriptManager.Effect;

            PrepareShader();
            this.LastCompileResult = effect.IsCompiled;

            if (effect.IsCompiled)
            {
                if (OnCodeChanged != null)
                {
                    OnCodeChanged(this, new EventArgs());
                }
            }

            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, this.scriptManager.LastCompileResults);
            }
           
        }

        /// <summary>
        /// Disposes the old instance before creating one from the new effect, then refreshes the
        /// shader parameters against it. Both variable fields are reset to null first, so a
        /// recompiled shader without a semantic disables that binding. Lookup exceptions are
        /// swallowed and leave the fields null.
        /// </summary>
        private void PrepareShader()
        {
            if (effect.IsCompiled)
            {
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }

                this.instance = new EffectInstance(container.RenderDevice, this.effect);
                this.shaderparams.UpdateParameters(instance);

                writeBufferVar = null;
                this.elementCountVar = null;
                

                try
                {
                    EffectVariable var = instance.Effect.GetVariableBySemantic("OUTPUTBUFFER");

                    if (var.IsValid && var.AsUnorderedAccessView() != null && var.AsUnorderedAccessView().IsValid)
                    {
                        writeBufferVar = var.AsUnorderedAccessView();
                    }

                    EffectVariable var2 = instance.Effect.GetVariableBySemantic("OUTPUTELEMENTCOUNT");

                    if (var2.IsValid && var2.AsScalar() != null && var2.AsScalar().IsValid)
                    {
                        this.elementCountVar = var2.AsScalar();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets the hidden editor variables and cached parameters, binds the buffer's UAV and
        /// element count, applies pass 0 and dispatches over ElementCount using the Group Size
        /// parameter, then clears compute state.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.instance == null || this.writeBufferVar == null || this.updated) return;

            var hiddenVariables = this.scriptManager.ScriptEditor.HiddenVariables;
            if (hiddenVariables != null)
            {
                for (int i = 0; i < hiddenVariables.Count; i++)
                {
                    try
                    {
                        // Each failure is ignored on its own, so one unknown name does not stop
                        // the remaining assignments.
                        this.instance.SetByName(hiddenVariables[i].Item1, hiddenVariables[i].Item2);
                    }
                    catch
                    {
                    }
                }
            }

            this.shaderparams.Apply();

            this.writeBufferVar.Set(this.buffer.UnorderedView);
            if (this.elementCountVar != null)
            {
                this.elementCountVar.Set(this.buffer.ElementCount);
            }

            this.instance.ApplyPass(this.container.RenderContext,0);
            this.container.RenderContext.DispatchX(this.buffer.ElementCount, groupX.Value);

            this.container.RenderContext.CleanUpCS();

            this.updated = true;
        }
    }
}
