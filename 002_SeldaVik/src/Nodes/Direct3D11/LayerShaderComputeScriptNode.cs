/*
 * Script node whose renderer is rebuilt from a binary payload. AssignContainer must run before
 * LoadBinaryData, because each load disposes any previous ShaderLayerComputeRenderer and builds a
 * new one from the device, the container and the data. Evaluate does no work, and Dispose releases
 * whatever renderer exists.
 */
using System.ComponentModel;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerShaders;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Scripting;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.Direct3D11
{
    [RootPatchNode(Name = "ComputeShader", Category = "Direct3D11", Author = "nodeauthor", SystemName = "flt.library.direct3d11.renderlayercomputeshader", Header = "CodeFile")]
    public class LayerShaderComputeScriptNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ShaderLayerComputeRenderer renderer;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graphicsDevice"></param>
        public LayerShaderComputeScriptNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }

        public void Evaluate()
        {
        }

        public event ScriptCompiledDelegate ScriptCompiled;

        private byte[] currentByteCode;

        public byte[] BinaryData => currentByteCode;

        public void LoadBinaryData(byte[] data)
        {
            // A null payload leaves the current renderer untouched instead of tearing it down.
            if (data == null) return;

            // The old renderer is released and the field is cleared first, so if the new
            // constructor throws, the node is left with no renderer rather than a disposed one.
            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }

            container.BeginBulkUpdate();

            renderer = new ShaderLayerComputeRenderer(graphicsDevice, container, data);

            container.EndBulkUpdate();
        }

        public void Dispose()
        {
            renderer?.Dispose();
        }
    }
}
