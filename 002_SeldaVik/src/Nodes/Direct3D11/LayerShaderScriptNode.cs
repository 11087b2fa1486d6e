/*
 * Script node that holds one ShaderLayerRenderer built from binary data passed to LoadBinaryData,
 * using the device and the container supplied earlier through AssignContainer. It reports no
 * binary data of its own, does nothing in Evaluate, and disposes its renderer in Dispose.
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
    [RootPatchNode(Name = "LayerShader", Category = "Direct3D11", Author = "nodeauthor", SystemName = "flt.library.direct3d11.renderlayershader", Header = "CodeFile")]
    public class LayerShaderScriptNode : IRootNodeInstance, IBinarySerializable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private IRootNodeContainer container;
        private ShaderLayerRenderer renderer;

        public LayerShaderScriptNode(IScriptEditor editor, Direct3D11GraphicsDevice graphicsDevice)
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

        public byte[] BinaryData => null;

        public void LoadBinaryData(byte[] data)
        {
            // Null data is ignored, keeping any renderer already built.
            if (data == null) return;

            if (renderer != null)
            {
                renderer.Dispose();
                renderer = null;
            }

            // The new renderer is constructed between BeginBulkUpdate and EndBulkUpdate on the
            // container it receives; if the constructor throws, EndBulkUpdate is not reached.
            container.BeginBulkUpdate();

            renderer = new ShaderLayerRenderer(graphicsDevice, container, data);

            container.EndBulkUpdate();
        }

        public void Dispose()
        {
            renderer?.Dispose();
        }
    }
}
