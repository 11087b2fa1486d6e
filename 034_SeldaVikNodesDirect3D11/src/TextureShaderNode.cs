/*
 * Keeps compiled effect bytes and a TextureShaderRenderer whose output texture the node exposes.
 * AssignContainer builds the renderer straight from stored bytes, and LoadBinaryData disposes any
 * current renderer and, when a container is set, builds a new one inside a bulk update. Evaluate
 * applies the renderer to the device's graphics context and skips when none exists. Dispose frees
 * the renderer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "TextureShader",
        Category = "DX11.Texture",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.textureshader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "TextureShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    [Content("Texture", ContentAttributeType.Texture)]
    public class TextureShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private TextureShaderRenderer renderer;
        private byte[] currentByteCode;

        public TextureShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Reads the renderer's output directly, so it needs a renderer to exist.
        /// </summary>
        public Texture2dReadView Texture => renderer.textureOutput.Value;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Creates the renderer here without a bulk update and without disposing an existing
            // one.
            if (currentByteCode != null)
            {
                renderer = new TextureShaderRenderer(graphicsDevice, this.container, currentByteCode);
            }
        }

        public void Evaluate()
        {
            // With no bytes loaded yet the renderer is null and this does nothing.
            renderer?.Apply(graphicsDevice.GraphicsContext);
        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                currentByteCode = data;
                // The old renderer is disposed even with no container, leaving the field null
                // until AssignContainer runs.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
                // Without a container the bytes are only stored; AssignContainer builds from them
                // later.
                if (container != null)
                {
                    container.BeginBulkUpdate();
                    renderer = new TextureShaderRenderer(graphicsDevice, container, data);
                    container.EndBulkUpdate();
                }
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref renderer);
        }
    }
}
