/*
 * Keeps compiled compute shader bytes and a VertexModifierRenderer built from them with its last
 * constructor argument set to true. LoadBinaryData stores the bytes and, with a container present,
 * disposes the previous renderer and creates a new one between BeginBulkUpdate and EndBulkUpdate.
 * AssignContainer replays stored bytes so a load before the container still yields a renderer.
 * Evaluate does nothing, and Dispose releases the renderer.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "VertexModifierShader",
        Category = "Direct3D11",
        SubCategory = "LastPass",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.vertexmodifierlastpass.shader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ModifyVertex.fx", "fx")]
    [Generator("hlsl.vertexmodifier.lastpass")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class VertexModifierLastPassShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private VertexModifierRenderer renderer;
        /// <summary>
        /// Bytes from the last non-null load, used by BinaryData and the replay in AssignContainer.
        /// </summary>
        private byte[] currentByteCode;

        public VertexModifierLastPassShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Applies bytes that were loaded while container was still null.
            if (currentByteCode != null)
            {
                LoadBinaryData(currentByteCode);
            }
        }

        public void Evaluate()
        {

        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            // A null array is ignored entirely.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // The existing renderer is released before a replacement is built.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }
                    container.BeginBulkUpdate();
                    renderer = new VertexModifierRenderer(graphicsDevice, container, data, true);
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
