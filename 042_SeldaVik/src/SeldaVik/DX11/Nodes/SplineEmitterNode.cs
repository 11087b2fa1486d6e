/*
 * Wraps a SplineEmitter as a scene-graph node with one spline-geometry input. InitializeBehaviour
 * builds the emitter and registers the spline handler and the emitter's properties with the
 * container. It then installs an UpdateProperties delegate that refreshes the connected spline
 * object, passes its splines to the emitter, and allows emission only while Enabled is set and a
 * resource is connected.
 */
namespace SeldaVik.DX11.Nodes
{
    using SeldaVik.API;

    using SharpDX;
    using SharpDX.Direct3D11;    
    
    using EvveTo;
    using EvveTo.Particles;

    using FeralTic.DX11;
    using FeralTic.DX11.Resources;

    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.DX11.SceneGraph;
    using SeldaVik.DX11.Devices;
    using SeldaVik.Rendering.Splines;

    using Nodes;

    [SceneGraphNode(
        Name = "SplineEmitter",
        Category = "Particles",
        SubCategory = "Emitters", 
        SystemName = "flt.dx11.sg.particles.emit.spline")]
    public class SplineEmitterNode : AbstractParticleEmitterNode<SplineEmitter>
    {
        ISplineGeometryObject resource;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SplineEmitter();
            this.Emitter.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<ISplineGeometryObject>(false);
            this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            this.Container.RegisterProperties<SplineEmitter.SplineEmitterProperties>(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                if (this.resource != null)
                {
                    this.resource.Update(null, null);
                    // After a disconnect the emitter keeps the last splines, but the delegate
                    // returns false while the resource is null.
                    this.Emitter.Splines = this.resource.Splines;
                }
                return this.Emitter.Properties.Enabled && this.resource != null;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnection clears the resource, whichever instance it was.
            this.resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The cast assumes every connected sub-object implements ISplineGeometryObject, the
            // one handler type registered here; another type would throw InvalidCastException.
            this.resource = (ISplineGeometryObject)instance;
        }
    }
}
