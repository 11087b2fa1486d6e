/*
 * Hosts an HLSL effect script as a node whose drawing is done by a ShaderLayerRenderer. The code
 * lives in the script editor; saving, setting Code or loading the template compiles it through the
 * effect manager, and a compiled effect is handed to the renderer, which rebuilds the node's pins.
 * Stored bytecode can be restored with LoadBinaryData without compiling. AssignContainer has to
 * run before Evaluate, compiling or loading, because those calls use the renderer and the
 * container's title.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Serialization;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using System;
using RenderState = SeldaVik.Graphics.Direct3D11.RenderState;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11
{
    [RootPatchNode(Name = "Shader", Category = "DX11.Layer", SubCategory = "Script", Author = "daldetro", SystemName = "flt.spreadflow.direct3d11.layer.shaderscript", Header = "CodeFile")]
    [Script("HLSL_Effect", "template.fx", "fx")]
    public class ShaderLayerScriptNode : SeldaVik.Graph.Interface.IRootNodeInstance, IScriptNodeInstance, IBinarySerializable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly FeralTic.DX11.RenderDevice device;
        IRootNodeContainer container;
        /// <summary>
        /// Created in AssignContainer; evaluating, compiling, loading and disposing all go through
        /// it.
        /// </summary>
        ShaderLayerRenderer layerContainer;
        IScriptEditor editor;

        DX11Effect effect;

        public ShaderLayerScriptNode(IScriptEditor editor, FeralTic.DX11.RenderDevice device, SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice)
        {
            this.device = device;
            this.graphicsDevice = graphicsDevice;

            this.editor = editor;
            // Each save in the editor triggers a compile.
            this.editor.OnSave += editor_OnSave;
            this.editor.SetHighlighter("HLSL");
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            layerContainer = new ShaderLayerRenderer(device, graphicsDevice, container);
        }

        public void Evaluate()
        {
            layerContainer.Evaluate();
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        public bool LastCompileResult { get; private set; }

        public string Extension
        {
            get
            {
                return ".fx";
            }
        }

        public string Code
        {
            get
            {
                return editor.Code;
            }
            set
            {
                editor.SetCode(value);

                //changed since the parameters change. 
                CompileShader();
            }
        }

        public void SetTemplateCode()
        {
            editor.SetTemplate("template.fx");
            CompileShader();
        }

        void editor_OnSave(object sender, EventArgs e)
        {
            CompileShader();
        }

        public event EventHandler OnCodeChanged;

        public IScriptEditor Editor
        {
            get
            {
                return editor;
            }
        }

        public byte[] BinaryData
        {
            get
            {
                // Null when the current effect did not compile, so only bytecode that compiled is
                // serialized.
                return this.effect.IsCompiled ? this.effect.ByteCode : null;
            }
        }

        public void LoadBinaryData(byte[] data)
        {
            // Null data leaves the current effect untouched; loaded bytecode takes the same
            // PrepareShader path as a fresh compile.
            if (data != null)
            {
                this.effect = DX11Effect.LoadFromByteCode(data);
                PrepareShader();
            }
        }

        void CompileShader()
        {
            // The field is replaced even when compilation fails, so LastCompileResult and
            // BinaryData follow the newest code, while PrepareShader leaves the renderer on the
            // last effect that compiled.
            effect = SeldaVik.DX11.EffectManager.Instance.FromString(Code);
            PrepareShader();

            LastCompileResult = effect.IsCompiled;

            if (effect.IsCompiled)
            {
                if (OnCodeChanged != null)
                {
                    OnCodeChanged(this, new EventArgs());
                }
            }

            // Compiler messages are parsed against the node's title and passed to both the editor
            // and ScriptCompiled, whether or not the compile succeeded.
            var results = ShaderCompilerErrorParser.ParseCompilerResult(effect.ErrorMessage, container.Title.Value);
            editor.ApplyCompileResults(results);

            if (ScriptCompiled != null)
            {
                ScriptCompiled(this, results);
            }
        }


        void PrepareShader()
        {
            // A failed effect is not attached, so the renderer and its pins stay as they were.
            if (!effect.IsCompiled)
            {
                LastCompileResult = false;
                return;
            }
            LastCompileResult = true;
            layerContainer.AttachEffect(effect);
            if (OnCodeChanged != null)
            {
                OnCodeChanged(this, new EventArgs());
            }
        }

        public void Dispose()
        {
            layerContainer.Dispose();
        }
    }
}
