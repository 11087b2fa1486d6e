/*
 * Runs a user-written HLSL effect as a multi-pass texture filter inside the root graph. The source
 * comes from the script editor or, on a client, from a stored string. CompileShader or LoadObject
 * hands the effect to PrepareShader, which rebuilds the EffectInstance, the per-pass settings, the
 * shader pins and the Technique list. Evaluate draws each pass of the chosen technique as a
 * full-screen triangle into a pooled render target, feeds each pass the previous pass's result,
 * and publishes the last target on the Output pin. AssignContainer has to run before any compile,
 * because compiling reads the container and fills the parameters it creates.
 */
using SeldaVik.Runtime;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Runtime.Scripting;
using SeldaVik.Core.SpreadFlow.Direct3D11;
using SeldaVik.Core.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11.Rendering;
using SharpDX.DXGI;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

namespace SeldaVik.Graph.Interface
{
    [RootPatchNode(Name = "Script", Category = "Shader", Unique = false,AlwaysRun = false, SystemName ="flt.root.dx11.script")]
    public class TextureShaderScriptInstance : IRootNodeInstance, IScriptNodeInstance, IBinaryPersistableNodeInstance
    {
        protected IRootNodeContainer Container { get; private set; }

        private bool haseditor = true;

        private IScriptEditor editor;
        private EffectInstance instance;

        private RenderDevice device;
        private RenderContext rendercontext;
        private IEnumParameter technique;

        private SceneGraphSettings settings;
        
        /// <summary>
        /// Output of the most recent Evaluate; it stays locked between frames so downstream nodes
        /// can keep reading it, and is unlocked at the start of the next enabled Evaluate or in
        /// Dispose.
        /// </summary>
        ResourcePoolEntry<DX11RenderTarget2D> lastframe;

        /// <summary>
        /// Per-pass settings (mip generation and target format), indexed by pass number.
        /// </summary>
        List<TextureShaderPass> passinfos = new List<TextureShaderPass>();

        RenderSemanticCache rendersemanticcache = new RenderSemanticCache();
        RootTextureShaderCache shaderparams = new RootTextureShaderCache();

        public TextureShaderScriptInstance(IScriptEditor editor, RenderDevice device,RenderContext context)
        {
            this.editor = editor;
            this.editor.OnSave += editor_OnSave;
            this.editor.SetHighlighter("HLSL");
            this.device = device;
            this.rendercontext = context;
            this.settings = new SceneGraphSettings(device);

        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.Container = container;
            
            // Starts with a placeholder enum; PrepareShader replaces it with the compiled effect's
            // techniques.
            technique = Container.CreateEnumParameter("Technique");
            technique.SetEnum(new DynamicEnum("tech"));

            // Replaces the cache made by the field initializer so that it is bound to this
            // container and its pin factory.
            shaderparams = new RootTextureShaderCache();
            shaderparams.SetContainer(Container);
            shaderparams.PinFactory = Container.PinFactory;

        }

        public void ResetControl()
        {
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        private void script_ScriptCompiled(IScriptNodeInstance sender, CompilerResults results)
        {
            if (ScriptCompiled != null)
                ScriptCompiled(this, results);
        }


        /// <summary>
        /// Uses instance, so an effect has to have been compiled or loaded first.
        /// </summary>
        public void Evaluate()
        {
            
            if (shaderparams.Enabled.Value)
            {
                // Returns the previous frame's output to the pool before this frame's targets are
                // locked.
                if (lastframe != null)
                {
                    lastframe.UnLock();
                }
                
                int width;
                int height;
                IDxTexture2D src;
                // With no input, or with Force Res on, the passes start from the device's white
                // texture at Default X by Default Y; otherwise they use the input's own size.
                // Width and height are the same for every pass.
                if (shaderparams.InputTexture.Value == null || shaderparams.ForcesRes.Value)
                {
                    src = device.DefaultTextures.WhiteTexture;
                    width = shaderparams.DefaultX.Value;
                    height = shaderparams.DefaultY.Value;
                }
                else
                {
                    src = shaderparams.InputTexture.Value;
                    width = src.Width;
                    height = src.Height;
                }
                
                int w = width;
                int h = height;

                // The starting format is the source's; a pass can override it below.
                Format fmt = src.Format;

                rendercontext.ClearShaderStages();
                device.Primitives.ApplyFullTriVS(rendercontext);

                instance.SelectTechnique(technique.Value);

                passinfos.Clear();
                for (int i = 0; i < instance.CurrentTechnique.Description.PassCount; i++)
                {
                    passinfos.Add(new TextureShaderPass(instance.CurrentTechnique.GetPassByIndex(i)));
                }

                // Pushes the texture pins into their shader variables once, before any pass is
                // drawn.
                shaderparams.Apply();

                bool first = true;

                List<ResourcePoolEntry<DX11RenderTarget2D>> locks = new List<ResourcePoolEntry<DX11RenderTarget2D>>();
                bool mips = false;
                for (int i = 0; i < instance.CurrentTechnique.Description.PassCount; i++)
                {
                    mips = passinfos[i].ApplyMips;

                    if (passinfos[i].TextureFormat != Format.Unknown)
                    {
                        fmt = passinfos[i].TextureFormat;
                    }

                    // Only these three formats are kept, and any other falls back to
                    // R8G8B8A8_UNorm. For example, a source in R16G16B16A16_Float with no pass
                    // format renders to R8G8B8A8_UNorm. That choice carries over to later passes
                    // because fmt is not reset inside the loop.
                    switch (fmt)
                    {
                        case Format.R8G8B8A8_Typeless:
                        case Format.R8G8B8A8_UNorm:
                        case Format.R32G32B32A32_Typeless:
                            break;
                        default:
                            fmt = Format.R8G8B8A8_UNorm;
                            break;

                    }


                    // Each pass locks its own target, and all of them stay locked until every pass
                    // has drawn, so the target bound as PREVIOUS is still held while the next pass
                    // reads it.
                    ResourcePoolEntry<DX11RenderTarget2D> mainT = device.ResourcePool.LockRenderTarget(w, h, fmt, new SharpDX.DXGI.SampleDescription(1,0),mips,0);     
                    locks.Add(mainT);

                    settings.TargetWidth = w;
                    settings.TargetHeight = h;
                   
                    // Default render states and the new target are pushed for each pass and popped
                    // right after the draw, leaving the context's stacks as they were.
                    rendercontext.RenderStateStack.PushDefault();

                    rendercontext.RenderTargetStack.Push(new IDxRenderTarget[]{ mainT.Element});


                    
                    // INITIAL always refers to the untouched input, and it is not set when there
                    // is no input.
                    if (shaderparams.InputTexture.Value != null)
                    {
                        shaderparams.BindTextureSemantic(instance, "INITIAL", shaderparams.InputTexture.Value);
                    }


                    // PREVIOUS is the source texture on the first pass and the previous pass's
                    // target after that.
                    if (first)
                    {
                        shaderparams.BindTextureSemantic(instance, "PREVIOUS", src);
                    }
                    else
                    {
                        shaderparams.BindTextureSemantic(instance, "PREVIOUS", lastframe.Element);
                    }
                    
                    rendersemanticcache.ApplyGlobals(instance, settings);

                    instance.ApplyPass(rendercontext, i);

                    device.Primitives.FullScreenTriangle.Draw(rendercontext);

                    rendercontext.RenderStateStack.Pop();
                    rendercontext.RenderTargetStack.Pop();

                    // Mips are generated after the draw so the next pass, or the output, can
                    // sample every level.
                    if (passinfos[i].ApplyMips)
                    {
                        rendercontext.Context.GenerateMips(mainT.Element.ShaderView);
                    }

                    lastframe = mainT;
                    first = false;


                }

                // Unlocks every pass target, including the final one, which is then locked again
                // on its own so that only the output stays held into the next frame.
                foreach (var l in locks)
                {
                    ResourcePoolEntry<DX11RenderTarget2D> mainT = l;
                    mainT.UnLock();
                }

                lastframe.Lock();

                shaderparams.OutputTexture.Value = lastframe.Element;

            }
            else
            {
                // When disabled, the input passes straight through, and the previous output stays
                // locked until the next enabled Evaluate or Dispose.
                shaderparams.OutputTexture.Value = shaderparams.InputTexture.Value;
            }
        }


        void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public void SetTemplateCode()
        {
            if (haseditor)
            {
                editor.SetTemplate("template.tfx");
                CompileShader();
            }
        }


        public IScriptEditor Editor
        {
            get { return editor; }
        }

        /// <summary>
        /// Reads and writes the editor's text, or the stored string when the node runs as a client;
        /// every set recompiles.
        /// </summary>
        public string Code
        {
            get 
            {
                if (haseditor)
                {
                    return editor.Code;
                }
                else
                {
                    return clientcode;
                }
            }
            set 
            {
                if (haseditor)
                {
                    editor.SetCode(value);
                }
                else
                {
                    clientcode = value;
                }
                CompileShader();
                
            }
        }

        string clientcode;

        public string Extension
        {
            get { return ".tfx"; }
        }

        public void SetAsClient(bool client)
        {
            // A client keeps its code in clientcode instead of the editor, and the editor is shown
            // only when the node is not a client.
            this.haseditor = !client;
            if (haseditor)
            {
                this.editor.ShowEditor();
            }
        }


        public event EventHandler OnCodeChanged;


        bool lastcompileresult;
        public bool LastCompileResult
        {
            get { return lastcompileresult; }
            private set { lastcompileresult = value; }
        }

        DX11Effect effect;
        private void CompileShader()
        {
            // In embedded mode the source is never compiled; the effect arrives as bytecode
            // through LoadObject instead.
            if (Container.Context.AppMode == AppMode.Embedded)
                return;
            effect = DX11Effect.CompileFromString(Code);
            PrepareShader();

        }
        private void PrepareShader()
        {
            // On a failed compile only LastCompileResult changes, and the previous instance,
            // passes, pins and Technique list stay in place.
            if (!effect.IsCompiled)
            {
                LastCompileResult = false;
                return;
            }
            LastCompileResult = true;
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }

            instance = new EffectInstance(device, effect);
            passinfos.Clear();
            // Pass settings are read from the effect's current technique on each compile, and
            // again by Evaluate after it selects its technique; Evaluate indexes this list by pass number.
            for (int i = 0; i < instance.CurrentTechnique.Description.PassCount; i++)
            {
                passinfos.Add(new TextureShaderPass(instance.CurrentTechnique.GetPassByIndex(i)));
            }

            // Rebuilds the shader parameters and pins for the new instance.
            shaderparams.UpdateParameters(instance, true, technique);

            ShaderTechniqueEnum en = new ShaderTechniqueEnum();
            en.Initialize(instance);
            technique.SetEnum(en);

            if (OnCodeChanged != null)
            {
                OnCodeChanged(this, new EventArgs());
            }
        }


        /// <summary>
        /// Bytecode of the current effect, which LoadObject turns back into an effect without
        /// recompiling the source.
        /// </summary>
        public byte[] PersistObject
        {
            get
            {
                return (byte[])effect.ByteCode;
            }
        }

        public void LoadObject(byte[] data)
        {
            effect = DX11Effect.LoadFromByteCode(data);
            PrepareShader();
        }


        /// <summary>
        /// Unsubscribes from the editor and returns the held output to the pool before disposing
        /// the instance.
        /// </summary>
        public void Dispose()
        {
            this.editor.OnSave -= editor_OnSave;
            if (lastframe != null)
            {
                lastframe.UnLock();
                lastframe = null;
            }
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
        }
    }
}
