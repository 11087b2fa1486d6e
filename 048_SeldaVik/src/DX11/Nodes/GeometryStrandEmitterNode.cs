/*
 * Scene-graph node that wraps a GeometryStrandEmitter. It takes one compute-geometry input through
 * the container's sink. The emitter's own Props instance is registered as the node's properties,
 * so the update callback only has to refresh and hand over the geometry. Emission is allowed while
 * the properties are enabled and geometry is connected.
 */
using FeralTic.DX11;
using SeldaVik.Core.DX11.Geometry;

using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.DX11;
using SeldaVik.API;
using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "GeomStrandEmitter", SystemName = "flt.dx11.sg.particles.emit.geometrystrands", Category = "Particles", SubCategory = "Emitters")]
    public class GeometryStrandEmitterNode : AbstractParticleEmitterNode<GeometryStrandEmitter>
    {
        /// <summary>
        /// The connected geometry. It is null when nothing is connected.
        /// </summary>
        IComputeGeometryObject resource;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new GeometryStrandEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
            this.Container.AddHandler<IComputeGeometryObject>(false);


            var sink = this.Container.Sink;

            sink.SubObjectConnected += Sink_SubObjectConnected;
            sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // The emitter's Props object itself is registered, not a copy made by this node, which
            // is why the callback below copies no property values.
            this.Container.RegisterProperties<GeometryStrandEmitter.Props>(this.Emitter.Properties); ;



            // Runs before each emit. It refreshes the geometry first, then reports whether
            // emission should happen.
            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;

                if (this.resource != null)
                {
                    resource.Update(null, null);
                    this.Emitter.Geometry = resource.Geometry;
                }
                // Without geometry this is false, and the emitter keeps the last Geometry it was
                // given.
                return this.Emitter.Properties.Enabled && this.resource != null;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Clears the input on any disconnect, whichever instance it was.
            this.resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The cast throws InvalidCastException for an object that is not an
            // IComputeGeometryObject.
            this.resource = (IComputeGeometryObject)instance;
        }
    }
}
