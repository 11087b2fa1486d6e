/*
 * Keeps compiled pixel shader bytes and a PixelMaterialRenderer built from them. LoadBinaryData
 * records the bytes and, if a container is set, disposes the old renderer and builds a new one
 * inside a container bulk update; AssignContainer reloads stored bytes so an early load is applied
 * once the container arrives. Evaluate has no work, and Dispose releases the renderer.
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
    Name = "PixelMaterialShader",
    Category = "Direct3D11",
    Author = "daldetro",
    SystemName = "flt.library.direct3d11.pixelmaterial2",
    Header = "CodeFile")]
    [Script("HLSL_Effect", "PixelMaterial.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.PixelShader)]
    public class PixelMaterialShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private PixelMaterialRenderer renderer;
        /// <summary>
        /// The latest non-null bytes; read through BinaryData and reused when the container is
        /// assigned.
        /// </summary>
        private byte[] currentByteCode;

        public PixelMaterialShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Covers the case where LoadBinaryData ran while container was still null.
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
            // Null is ignored, keeping the previous bytes and renderer.
            if (data != null)
            {
                currentByteCode = data;
                if (container != null)
                {
                    // The previous renderer is disposed before a new one takes the field.
                    if (renderer != null)
                    {
                        renderer.Dispose();
                        renderer = null;
                    }
                    container.BeginBulkUpdate();
                    renderer = new PixelMaterialRenderer(graphicsDevice, container, data);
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
