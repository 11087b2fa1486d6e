/*
 * Renders a procedural texture by running a user-edited pixel shader into a fixed-size render
 * target that the node creates itself. AssignContainer creates the Width, Height, Mips and Format
 * parameters, allocates the target, and hooks the end-of-frame and editor-save events; width,
 * height and mips changes recreate the target. Code edits, saves and template resets recompile
 * through the shared script manager and rebuild the effect instance. Update then draws once per
 * frame into the target, which is exposed as the node's resource.
 */
using System;
using System.ComponentModel;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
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
        Name = "Texture",
        Category = "Resources",
        SubCategory = "Scripts",
        SystemName = "flt.dx11.resource.texture.scripts",
        Help = @"
Creates a texture using a pixel shader

Additional field usage: [Size] [Stride]

")]
    public class TextureScriptNode :
        ISceneGraphNodeInstance,
        IResourceObject,
        IScriptNodeInstance
    {
        /// <summary>
        /// Shader parameters exposed on the node; they are linked to each new instance in
        /// PrepareShader and applied on every Update.
        /// </summary>
        private ShaderParameterCache shaderparams = new ShaderParameterCache();
        private INodeParameter<int> width;
        private INodeParameter<int> height;
        private INodeParameter<bool> mips;
        private INodeParameter<Format> format;

        private ISceneGraphNodeContainer container;

        private DX11RenderTarget2D renderTarget;
        private EffectInstance instance;
        private DX11Effect effect;

        /// <summary>
        /// Set after drawing and cleared at frame end, which limits Update to one draw per frame.
        /// </summary>
        private bool updated = false;

        private readonly ShaderScriptManager scriptManager;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            container.BindInterface<IResourceObject>(this);
            container.Context.OnEndFrame += this.Context_OnEndFrame;
            this.shaderparams.SetContainer(this.container);
            width = container.CreateParameter<int>("Width", 512);
            height = container.CreateParameter<int>("Height", 512);
            mips = container.CreateParameter<bool>("Mips", false);
            format = container.CreateParameter<SharpDX.DXGI.Format>("Format", SharpDX.DXGI.Format.R8G8B8A8_UNorm);

            // Format has no handler here, so a new format is picked up only when one of these
            // three parameters triggers SetBuffer.
            this.width.ValueChanged += this.RebuildTarget;
            this.height.ValueChanged += this.RebuildTarget;
            this.mips.ValueChanged += this.RebuildTarget;

            this.container.MarkAsDefault(this.width);
            this.container.MarkAsDefault(this.height);
            this.container.MarkAsDefault(this.mips);
            this.container.MarkAsDefault(format);
            // Allocates the first target only after all parameters exist, since SetBuffer reads
            // width, height and format.
            SetBuffer();
            this.scriptManager.ScriptEditor.OnSave += editor_OnSave;

        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void RebuildTarget(object sender, EventArgs e)
        {
            SetBuffer();
        }
        /// <summary>
        /// Disposes the previous target before creating the new one, so Resource returns a
        /// different object after a rebuild. The target uses one sample with quality 0, meaning no
        /// multisampling; with the defaults it is 512x512 in R8G8B8A8_UNorm.
        /// </summary>
        private void SetBuffer()
        {
            if (this.renderTarget != null)
            {
                this.renderTarget.Dispose();
                this.renderTarget = null;
            }

            this.renderTarget = new DX11RenderTarget2D(container.RenderDevice, width.Value, height.Value,
                new SampleDescription(1, 0), format.Value);

        }

        public void Dispose()
        {
            if (instance != null)
            {
                instance.Dispose();

            }
            // The node created the target in SetBuffer, so it disposes it here.
            if (this.renderTarget != null)
            {
                this.renderTarget.Dispose();
            }
        }

        public IDxShaderResource Resource
        {
            get { return renderTarget; }
        }

        private void editor_OnSave(object sender, EventArgs e)
        {
            this.CompileShader();
        }


        public TextureScriptNode(ShaderScriptManager scriptManager)
        {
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
        /// Embedded mode skips compilation, so instance stays null and Update draws nothing. A
        /// failed compile keeps the last instance. OnCodeChanged fires only on success, and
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

        /// <summary>
        /// Replaces the instance only when the new effect compiled, disposing the old one first,
        /// and re-links the cached shader parameters to the new instance.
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

            }


        }

        /// <summary>
        /// Returns early when no instance exists or this frame has already drawn. Hidden editor
        /// variables are set by name, with each failure ignored on its own, and then the cached
        /// parameters are applied before drawing.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.instance == null || this.updated) return;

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
            
            this.shaderparams.Apply();

            RenderContext context = this.container.RenderContext;
            // Pushing the target makes it the draw destination, and the Pop after Draw restores
            // whatever was bound before.
            context.RenderTargetStack.Push(renderTarget);
          
            this.container.RenderDevice.Primitives.ApplyFullTriVS(context);
            this.instance.ApplyPass(container.RenderContext,0);

            // Draws three vertices using the full-triangle vertex stage and pass 0 of the effect.
            context.Context.Draw(3,0);
            context.RenderTargetStack.Pop();

            this.updated = true;
        }
    }
}
