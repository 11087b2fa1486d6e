/*
 * Renders a texture by running a user-edited pixel shader over textures from connected child
 * nodes. Children are gathered by a MultipleGenericHandler of IIndexableTextureObject, and each
 * frame Update binds every child's view to the shader slot chosen by its Index. The child in slot
 * 0 decides the output size and format. The output is a render target locked from the device's
 * resource pool on each update and released on the next update or on Dispose. Compilation follows
 * the script editor's save and code changes, and PrepareShader caches the variables tagged
 * INITIAL0 to INITIAL9 (or INITIAL), TIME and TARGETSIZE.
 */
using System;
using System.ComponentModel;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Serialization;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Scripting;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.DX11.SceneGraph.Resources
{
    [SceneGraphNode(
        Name = "TextureFilter",
        Category = "Resources",
        SubCategory = "Scripts",
        SystemName = "flt.dx11.resource.texturefilter.scripts",
        Help = @"
Creates a texture using a pixel shader

Additional field usage: [Size] [Stride]

")]
    [Content("Texture", ContentAttributeType.Texture)]
    public class TextureFilterScriptNode :
        ISceneGraphNodeInstance,
        IResourceObject,
        IScriptNodeInstance
    {
        private ShaderParameterCache shaderparams = new ShaderParameterCache();

        /// <summary>
        /// Connected texture inputs; each child's Index picks the INITIAL slot that its view is
        /// bound to.
        /// </summary>
        private MultipleGenericHandler<IIndexableTextureObject> resourceObject;
        private INodeParameter<bool> mips;

        private ISceneGraphNodeContainer container;

        private EffectScalarVariable currentTimeVariable;
        private EffectVectorVariable targetSizeVariable;
        /// <summary>
        /// Pooled output target; it stays null until the first Update that has a slot-0 input, so
        /// Texture and Resource return null before then.
        /// </summary>
        private ResourcePoolEntry<DX11RenderTarget2D> renderTargetPoolEntry;
        private readonly RenderDevice renderDevice;
        private EffectInstance instance;
        private DX11Effect effect;
        /// <summary>
        /// One slot per INITIALn semantic, for n from 0 to 9; an entry stays null when the shader
        /// has no valid variable for it.
        /// </summary>
        private EffectShaderResourceVariable[] initialVariables = new EffectShaderResourceVariable[10];

        /// <summary>
        /// Cleared at frame end by Context_OnEndFrame, so Update renders at most once per frame.
        /// </summary>
        private bool updated = false;

        private readonly ShaderScriptManager scriptManager;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IResourceObject>(this);
            container.Context.OnEndFrame += this.Context_OnEndFrame;
            this.resourceObject = new MultipleGenericHandler<IIndexableTextureObject>(container);
            this.shaderparams.SetContainer(this.container);
            mips = container.CreateParameter<bool>("Mips", false);
            this.container.MarkAsDefault(mips);
            this.scriptManager.ScriptEditor.OnSave += editor_OnSave;

        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        public ShaderResourceView Texture
        {
            get
            {
                return this.renderTargetPoolEntry != null ? this.renderTargetPoolEntry.Element.ShaderView : null;
            }
        }

        public void Dispose()
        {
            if (this.instance != null)
            {
                this.instance.Dispose();
            }

            // Releases the pool lock instead of disposing the target, and clears the field.
            if (this.renderTargetPoolEntry != null)
            {
                this.renderTargetPoolEntry.UnLock();
                this.renderTargetPoolEntry = null;
            }
        }

        public IDxShaderResource Resource
        {
            get { return this.renderTargetPoolEntry != null ? this.renderTargetPoolEntry.Element : null; }
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            this.CompileShader();
        }


        /// <summary>
        /// Keeps the device whose resource pool supplies the output target.
        /// </summary>
        public TextureFilterScriptNode(RenderDevice renderDevice, ShaderScriptManager scriptManager)
        {
            this.renderDevice = renderDevice;
            this.scriptManager = scriptManager;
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
            this.scriptManager.ScriptEditor.SetTemplate("ProceduralTexture.tfx");
            CompileShader();
        }

        /// <summary>
        /// Skipped in embedded mode, which leaves instance null so Update never renders. A failed
        /// compile keeps any earlier instance. OnCodeChanged is raised only on success, and
        /// ScriptCompiled after every attempt.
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

                // Each slot looks up semantic INITIAL0 through INITIAL9, and variables that are
                // not valid are stored as null so Update can skip them.
                for (int i = 0; i < initialVariables.Length; i++)
                {
                    initialVariables[i] = instance.GetVariableBySemantic("INITIAL" + i).AsShaderResource();
                    if (initialVariables[i] != null && initialVariables[i].IsValid == false)
                    {
                        initialVariables[i] = null;
                    }
                }
                // A valid plain INITIAL replaces INITIAL0 in slot 0; otherwise INITIAL0 is kept.
                var plainInitial = instance.GetVariableBySemantic("INITIAL").AsShaderResource();
                if (plainInitial != null && plainInitial.IsValid)
                {
                    initialVariables[0] = plainInitial;
                }

                // TIME and TARGETSIZE are optional; when either is null, Update does not set it.
                this.currentTimeVariable = instance.GetVariableBySemantic("TIME").AsScalar();
                if (currentTimeVariable != null && currentTimeVariable.IsValid == false)
                {
                    currentTimeVariable = null;
                }

                this.targetSizeVariable = instance.GetVariableBySemantic("TARGETSIZE").AsVector();
                if (targetSizeVariable != null && targetSizeVariable.IsValid == false)
                {
                    targetSizeVariable = null;
                }
                
            }
        }

        /// <summary>
        /// Runs once per frame: it clears the slots, binds the inputs, sizes a pooled target from
        /// the slot-0 input, sets the hidden, cached, time and size variables, then draws pass 0
        /// into the target.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.instance == null || this.updated) return;

            // All slots are unbound first, so a slot with no child this frame does not keep the
            // previous frame's texture.
            for (int i = 0; i < initialVariables.Length; i++)
            {
                initialVariables[i]?.SetResource(null);
            }

            IDxTexture2D initialTexture = null;

            for (int i =0; i < this.resourceObject.ChildCount; i++)
            {
                // Each child is updated before its Resource is read, so the view bound here
                // reflects that update.
                this.resourceObject.Children[i].Update(parent, settings);
                int setc = this.resourceObject.Children[i].Index;
                // Index is mapped onto the ten slots with MathUtils.InfiniteModIndexer. A slot
                // whose variable is null gets nothing bound, yet a child mapped to slot 0 still
                // becomes the size and format source. If several children map to the same slot,
                // the last one wins both the binding and the slot-0 role.
                setc = MathUtils.InfiniteModIndexer(setc, this.initialVariables.Length);
                if (this.initialVariables[setc] != null)
                {
                    this.initialVariables[MathUtils.InfiniteModIndexer(setc, this.initialVariables.Length)].SetResource(this.resourceObject.Children[i].Resource.ShaderView);
                }

                if (setc == 0)
                {
                    initialTexture = (IDxTexture2D)this.resourceObject.Children[i].Resource;
                }
            }

            // Without a slot-0 input, nothing is drawn and updated stays false, so a later Update
            // in the same frame tries again.
            if (initialTexture == null) return;

            // The previous target is unlocked and a new one is locked each frame to match the
            // slot-0 input: a 1920x1080 input yields a 1920x1080 target in the same format, with
            // mips set by the Mips parameter.
            if (this.renderTargetPoolEntry != null)
                this.renderTargetPoolEntry.UnLock();
            this.renderTargetPoolEntry = this.renderDevice.ResourcePool.LockRenderTarget(initialTexture.Width, initialTexture.Height, initialTexture.Format, mips.Value);

            var hiddenVariables = this.scriptManager.ScriptEditor.HiddenVariables;
            if (hiddenVariables != null)
            {
                for (int i = 0; i < hiddenVariables.Count; i++)
                {
                    try
                    {
                        this.instance.SetByName(hiddenVariables[i].Item1, hiddenVariables[i].Item2);
                    }
                    catch
                    {
                    }
                }
            }

            //Here we call to update the shader parameters.
            this.shaderparams.Apply();

            RenderContext context = this.container.RenderContext;
            // The target is pushed before drawing and popped afterwards, so the target that was
            // current before this node is restored.
            context.RenderTargetStack.Push(renderTargetPoolEntry.Element);
            if (this.currentTimeVariable != null)
            {
                // Elapsed time in seconds, converted to float for the scalar variable.
                this.currentTimeVariable.Set((float)container.Context.Time.TotalSeconds);
            }
            if (this.targetSizeVariable != null)
            {
                // Receives the input size, for example (1920, 1080).
                this.targetSizeVariable.Set(new Vector2(initialTexture.Width, initialTexture.Height));
            }

            this.container.RenderDevice.Primitives.ApplyFullTriVS(context);
            this.instance.ApplyPass(container.RenderContext,0);

            // Draws three vertices using the full-triangle vertex stage set above and pass 0 of
            // the effect.
            context.Context.Draw(3,0);
            context.RenderTargetStack.Pop();

            this.updated = true;
        }
    }
}
