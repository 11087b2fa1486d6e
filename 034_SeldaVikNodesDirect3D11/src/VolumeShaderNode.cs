/*
 * Keeps compiled effect bytes and a VolumeShaderRenderer built from them. AssignContainer creates
 * the renderer directly from stored bytes; LoadBinaryData disposes any current renderer and, only
 * with a container set, builds a new one inside a bulk update. Evaluate applies the renderer to
 * the device's graphics context when one exists, and Dispose releases it.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.VolumeShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "VolumeShader",
        Category = "DX11.Texture",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.volumeshader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "VolumeShader.fx", "fx")]
    [ShaderByteCodeType(ShaderByteCodeType.Effect)]
    public class VolumeShaderNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private VolumeShaderRenderer renderer;
        private byte[] currentByteCode;

        public VolumeShaderNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // Built without a bulk update and without disposing any renderer already held.
            if (currentByteCode != null)
            {
                renderer = new VolumeShaderRenderer(graphicsDevice, this.container, currentByteCode);
            }
        }

        public void Evaluate()
        {
            // A null renderer, before any usable load, makes this a no-op.
            renderer?.Apply(graphicsDevice.GraphicsContext);
        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            if (data != null)
            {
                currentByteCode = data;
                // Disposal happens before the container check, so without a container the renderer
                // stays null until AssignContainer.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
                // With no container the bytes are only kept for AssignContainer.
                if (container != null)
                {
                    container.BeginBulkUpdate();
                    renderer = new VolumeShaderRenderer(graphicsDevice, container, data);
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
