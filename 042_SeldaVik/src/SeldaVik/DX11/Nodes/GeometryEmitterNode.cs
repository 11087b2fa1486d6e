/*
 * Wraps a GeometryEmitter as a scene-graph particle emitter node whose input is one
 * compute-geometry object. InitializeBehaviour creates and initializes the emitter, registers the
 * geometry handler, subscribes to the sink's connect and disconnect events, and creates four
 * parameters. The UpdateProperties delegate copies the parameter values into the emitter's
 * properties each time it is invoked, refreshes the connected geometry, and reports whether to
 * emit. The sink handlers keep the shared resource field in step with what is plugged in.
 */
namespace SeldaVik.DX11.Nodes
{
    using SeldaVik.API;

    using SharpDX;
    using SharpDX.Direct3D11;    
    
    using EvveTo;
    using EvveTo.Particles;

    using FeralTic.DX11;
    using FeralTic.DX11.Geometry;
    using FeralTic.DX11.Resources;

    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.DX11.SceneGraph;
    using SeldaVik.DX11.Devices;
    using SeldaVik.Rendering.Shapes;

    using Nodes;

    [SceneGraphNode(
        Name = "GeometryEmitter",
        Category = "Particles",
        SubCategory = "Emitters", 
        SystemName = "flt.dx11.sg.particles.emit.geometry")]
    public class GeometryEmitterNode : AbstractParticleEmitterNode<GeometryEmitter>
    {
        protected INodeParameter<bool> enabled;
        /// <summary>
        /// Set by the connect handler and cleared by the disconnect handler; the UpdateProperties
        /// delegate reads it to decide whether emission can run.
        /// </summary>
        IComputeGeometryObject resource;
        INodeParameter<int> count;
        INodeParameter<float> velscale;
        INodeParameter<Color4> emitcolor;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new GeometryEmitter();
            this.Emitter.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<IComputeGeometryObject>(false);

            this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            this.enabled = this.Container.CreateParameter<bool>("Enabled", true);
            this.count = this.Container.CreateParameter<int>("Count", 32);
            this.velscale = this.Container.CreateParameter<float>("Velocity Scale", 1.0f);
            this.emitcolor = this.Container.CreateParameter<Color4>("Color", Color4.White);

            // The delegate returns false while nothing is connected, even if Enabled is true, so
            // emission needs both the parameter and a connected resource.
            this.Emitter.UpdateProperties = () =>
            {
                GeometryEmitter.GeometryEmitterProperties p = this.Emitter.Properties;
                p.Color = this.emitcolor.Value;
                p.Count = this.count.Value;
                p.VelocityScale = this.velscale.Value;
                p.Enabled = this.enabled.Value;
                if (this.resource != null)
                {
                    // The resource is updated, with null parent and settings, before Geometry is
                    // read, so the emitter gets the geometry produced by this update.
                    this.resource.Update(null, null);
                    this.Emitter.Geometry = this.resource.Geometry;
                }
                return this.Emitter.Properties.Enabled && this.resource != null;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Clears the resource whichever instance disconnects, so UpdateProperties returns
            // false until something connects again.
            this.resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The cast assumes every connected sub-object implements IComputeGeometryObject, the
            // one handler type registered here; an instance of another type would throw
            // InvalidCastException.
            this.resource = (IComputeGeometryObject)instance;
        }
    }
}
