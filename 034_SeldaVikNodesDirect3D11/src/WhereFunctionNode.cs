/*
 * Keeps compiled compute shader bytes and a ShaderWhereComputeRenderer that Evaluate runs through
 * Process. AssignContainer only stores the container and never rebuilds from stored bytes, while
 * LoadBinaryData uses the container unchecked. A container must therefore be assigned before a
 * non-null load, and a load must happen before the first Evaluate.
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
        Name = "WhereFunction",
        Category = "Direct3D11",
        Author = "daldetro",
        SystemName = "flt.library.direct3d11.wherefunction",
        Header = "CodeFile")]
    [Script("HLSL_Effect", "WhereFunction.fx", "fx")]
    [Generator("hlsl.functiontowhere")]
    [ShaderByteCodeType(ShaderByteCodeType.ComputeShader)]
    public class WhereFunctionNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ShaderWhereComputeRenderer renderer;
        private byte[] currentByteCode;
        public WhereFunctionNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }

        public void Evaluate()
        {
            // Called without a null check; requires a renderer from a prior non-null load.
            renderer.Process();
        }

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            // Null input keeps the previous bytes and renderer.
            if (data != null)
            {
                currentByteCode = data;
                // The previous renderer is disposed before the new bytes replace it.
                if (renderer != null)
                {
                    renderer.Dispose();
                    renderer = null;
                }

                // Assumes AssignContainer already ran, since container is not checked.
                container.BeginBulkUpdate();
                renderer = new ShaderWhereComputeRenderer(graphicsDevice, container, data);
                container.EndBulkUpdate();

            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref renderer);
        }
    }
}
