/*
 * Keeps compiled compute shader bytes and a VertexModifierRenderer built from them with its last
 * constructor argument set to false, which is its only difference from the last-pass variant.
 * LoadBinaryData records bytes and rebuilds the renderer inside a container bulk update when a
 * container exists; AssignContainer replays stored bytes. Evaluate is empty and Dispose frees the
 * renderer.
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
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.vertexmodifier.shader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "ModifyVertex.fx", "fx")]
    [Generator("hlsl.vertexmodifier")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class VertexModifierShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private VertexModifierRenderer renderer;
        /// <summary>
        /// Latest bytes, exposed through BinaryData and replayed on container assignment.
        /// </summary>
        private byte[] currentByteCode;

        public VertexModifierShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Lets a load that came before the container still produce a renderer.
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
            // Null input leaves state untouched.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // Disposes the current renderer so only the new one stays held.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }
                    container.BeginBulkUpdate();
                    renderer = new VertexModifierRenderer(graphicsDevice, container, data, false);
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
