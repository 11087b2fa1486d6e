/*
 * Hosts a texture shader script as a node that renders through a TextureShaderRenderer and exposes
 * that renderer's output texture. The editor's code is compiled directly into an effect on save,
 * on setting Code or on loading the template, and only an effect that compiled is attached to the
 * renderer. Stored bytecode can also be restored. Evaluate renders with the context given at
 * construction on every call, and AssignContainer creates the renderer, so it has to come before
 * any other use.
 */
using FeralTic.DX11;
using SeldaVik.Core;
using SeldaVik.Core.Serialization;
using SeldaVik.Core.SpreadFlow.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;
using System;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11
{
    [RootPatchNode(Name = "TextureShader", Category = "DX11.Texture", Author = "daldetro", SystemName = "flt.spreadflow.direct3d11.textureshader", Header = "CodeFile")]
    [Content("Texture", SeldaVik.Runtime.ContentAttributeType.Texture)]
    public class TextureShaderScriptNode : IRootNodeInstance, IScriptNodeInstance, IBinarySerializable
    {
        readonly RenderDevice device;
        readonly RenderContext context;
        IRootNodeContainer container;
        IScriptEditor editor;
        TextureShaderRenderer renderer;

        DX11Effect effect;

        public TextureShaderScriptNode(IScriptEditor editor, RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;

            this.editor = editor;
            this.editor.OnSave += editor_OnSave;
            this.editor.SetHighlighter("HLSL");

        }

        public IDxTexture2D Texture
        {
            get
            {
                // Reads the current value of the renderer's texture output.
                return renderer.textureOutput.Value;
            }
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            this.renderer = new TextureShaderRenderer(device, this.container);
        }

        public void Evaluate()
        {
            renderer.Render(context);
        }

        public event ScriptCompiledDelegate ScriptCompiled;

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
            if (data != null)
            {
                this.effect = DX11Effect.LoadFromByteCode(data);
                // Loaded bytecode is attached directly, with no compile step and no compile
                // results sent to the editor.
                renderer.AttachEffect(effect);
            }
        }

        public bool LastCompileResult { get; private set; }

        public string Extension
        {
            get
            {
                return ".tfx";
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
            editor.SetTemplate("template.tfx");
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

        void CompileShader()
        {

            // Compiled directly rather than through the effect manager; a failed effect still
            // replaces the field, so BinaryData becomes null while the renderer keeps the effect
            // attached last.
            effect = DX11Effect.CompileFromString(Code);

            LastCompileResult = effect.IsCompiled;

            if (effect.IsCompiled)
            {
                renderer.AttachEffect(effect);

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

        public void Dispose()
        {
            renderer.Dispose();
        }
    }
}
