/*
 * Keeps compiled compute shader bytes and a ShaderSlicewiseComputeRenderer that Evaluate runs
 * through Process each time. Unlike sibling nodes, AssignContainer only stores the container and
 * does not rebuild from stored bytes, and LoadBinaryData uses the container without checking it.
 * The required order is therefore AssignContainer, then LoadBinaryData with non-null bytes, then
 * Evaluate.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.ComputeShaders;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Scripting;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(
        Name = "SlicewiseShader",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.renderlayerslicewiseshader",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "SlicewiseFunction.fx", "fx")]
    [Generator("hlsl.functiontoslicewise")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class ShaderSlicewiseNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ShaderSlicewiseComputeRenderer renderer;
        private byte[] currentByteCode;

        public ShaderSlicewiseNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }

        /// <summary>
        /// Calls Process with no null check, so a renderer must already exist from LoadBinaryData.
        /// </summary>
        public void Evaluate()
        {
            renderer.Process();
        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            // Null leaves the bytes and renderer unchanged.
            if (data != null)
            {
                currentByteCode = data;
                // The old renderer is disposed before a new one is built from the new bytes.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }
                // The container is used unguarded, so it must have been assigned before any
                // non-null load.
                container.BeginBulkUpdate();
                renderer = new ShaderSlicewiseComputeRenderer(graphicsDevice, container, data);
                container.EndBulkUpdate();
            }
        }
        public void Dispose()
        {
            Utilities.SafeDispose(ref renderer);
        }
    }
}
