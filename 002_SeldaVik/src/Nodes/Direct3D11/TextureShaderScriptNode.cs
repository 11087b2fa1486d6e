/*
 * Script node that renders a texture through a TextureShaderRenderer built from binary data.
 * LoadBinaryData replaces the renderer using the container set by AssignContainer. Each Evaluate
 * applies the renderer on the device's graphics context, and the Texture property exposes the
 * renderer's output.
 */
using System.ComponentModel;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.TextureShaders;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "TextureShader", Category = "DX11.Texture", Author = "nodeauthor", SystemName = "flt.library.direct3d11.textureshader", Header = "CodeFile")]
    [Content("Texture", ContentAttributeType.Texture)]
    public class TextureShaderScriptNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private TextureShaderRenderer renderer;

        public TextureShaderScriptNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        /// <summary>
        /// Valid only after LoadBinaryData has created a renderer; before that the renderer field
        /// is null and reading Texture throws NullReferenceException.
        /// </summary>
        public Texture2dReadView Texture => renderer.textureOutput.Value;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }

        public void Evaluate()
        {
            // Skipped while no payload has been loaded, so evaluating an empty node draws nothing.
            renderer?.Apply(graphicsDevice.GraphicsContext);
        }

        public byte[] BinaryData => null;

        public void LoadBinaryData(byte[] data)
        {
            if (data == null) return;

            // The previous renderer is disposed before the next is built, so a reload does not
            // leave two renderers alive.
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }

            container.BeginBulkUpdate();

            renderer = new TextureShaderRenderer(graphicsDevice, container, data);

            container.EndBulkUpdate();
        }

        public void Dispose()
        {
            renderer?.Dispose();
        }
    }
}
