/*
 * Hosts compiled effect bytes by giving EffectBinaryHostNode a factory that builds a
 * ShaderLayerComputeRenderer from the device, node container and byte array.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Nodes.Direct3D11
{
    public class ComputeBinaryNode : EffectBinaryHostNode
    {
        public ComputeBinaryNode(Direct3D11GraphicsDevice graphicsDevice) : base(graphicsDevice, (Direct3D11GraphicsDevice dev, IRootNodeContainer c, byte[] data) =>
        {
            return new Graphics.Direct3D11.LayerShaders.ShaderLayerComputeRenderer(dev, c, data);
        })
        {

        }
    }
}
