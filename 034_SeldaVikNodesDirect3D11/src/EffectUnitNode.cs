/*
 * Hosts compiled effect bytes by giving EffectBinaryHostNode a factory that turns the device,
 * container and bytes into an EffectUnitRenderer.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Effects;

namespace SeldaVik.Nodes.Direct3D11
{
    public class EffectUnitNode : EffectBinaryHostNode
    {
        public EffectUnitNode(Direct3D11GraphicsDevice graphicsDevice) : base(graphicsDevice, (Direct3D11GraphicsDevice dev, IRootNodeContainer c, byte[] data) =>
        {
            return new Graphics.Direct3D11.LayerShaders.EffectUnitRenderer(dev, c, data);
        })
        {

        }
    }
}
