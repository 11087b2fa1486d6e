/*
 * Node named GeoEmitter that builds a GeoEmitter on the node's render device and registers the
 * emitter's property set with the container. Its UpdateProperties delegate returns only the
 * emitter's Enabled flag.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using EvveTo.Particles;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "GeoEmitter", Category = "Particles", SubCategory = "Emitters", SystemName="flt.dx11.sg.particles.emit.geoemitter")]
    public class GeoEmitterNode : AbstractParticleEmitterNode<GeoEmitter>
    {
        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            this.Emitter = new GeoEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
            this.Container.RegisterProperties<GeoEmitter.GeoEmitterProperties>(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                return this.Emitter.Properties.Enabled;
            };
        }
    }
}
