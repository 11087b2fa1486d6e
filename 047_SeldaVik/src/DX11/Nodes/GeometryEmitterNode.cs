/*
 * Node that feeds a GeometryEmitter from a connected compute-geometry object. It registers a
 * handler for IComputeGeometryObject and tracks the connected instance through the sink's connect
 * and disconnect events. On each property update it refreshes that object and passes its Geometry
 * to the emitter.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using FeralTic.DX11;
using EvveTo.Particles;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "GeometryEmitter", Category = "Particles", SubCategory = "Emitters", SystemName="flt.dx11.sg.particles.emit.geometry")]
    public class GeometryEmitterNode : AbstractParticleEmitterNode<GeometryEmitter>
    {
     
        private IComputeGeometryObject resource;
 

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new GeometryEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
            this.Container.AddHandler<IComputeGeometryObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.Container.RegisterProperties<GeometryEmitter.GeometryEmitterProperties>(this.Emitter.Properties);
            
            this.Emitter.UpdateProperties = () =>
                {
                    var p = this.Emitter.Properties;
                    // Update(null, null) refreshes the connected object before its Geometry is
                    // read; with nothing connected, the emitter keeps its last Geometry but the
                    // returned flag is false.
                    if (this.resource != null)
                    {
                        this.resource.Update(null, null);
                        this.Emitter.Geometry = this.resource.Geometry;
                    }
                    
                    return this.Emitter.Properties.Enabled && this.resource != null;
                };
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            this.resource = null;            
        }

        void Sink_SubObjectConnected(object instance)
        {
            // The cast throws InvalidCastException for an instance that is not an
            // IComputeGeometryObject; disconnection clears the field for any instance.
            this.resource = (IComputeGeometryObject)instance;
        }
    }
}
