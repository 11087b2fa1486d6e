/*
 * SdfEmitter node that links an SdfEmitter to a distance-volume resource and an optional
 * transform. It registers handlers for ISdfResource, ITransformObject and
 * IRenderableControllerObject, and stores the first two as they connect or disconnect. On each
 * property update it refreshes the resource and copies its DistanceVolume and the transform matrix
 * into the emitter. It reports the emitter as active only when it is enabled and a resource is
 * present.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Runtime;
using FeralTic.DX11;
using EvveTo.Particles;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SdfEmitter", Category = "Particles", SubCategory = "Emitters", SystemName="flt.dx11.sg.particles.emit.sdf")]
    public class SdfEmitterNode : AbstractParticleEmitterNode<SdfEmitter>
    {
     
        private ISdfResource resource;
        private ITransformObject transform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SdfEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);
            this.Container.AddHandler<ISdfResource>(false);
            this.Container.AddHandler<ITransformObject>(false);
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.Container.RegisterProperties<SdfEmitter.SdfEmitterProperties>(this.Emitter.Properties);
            
            this.Emitter.UpdateProperties = () =>
                {
                    var p = this.Emitter.Properties;

                    this.Emitter.Properties.Enabled = this.Emitter.Properties.Enabled;

                    if (this.resource != null)
                    {
                        this.resource.Update(null, null);
                        this.Emitter.Volume = this.resource.DistanceVolume;
                    }

                    // Without a connected transform the emitter gets the identity matrix, so no
                    // earlier matrix lingers after disconnection.
                    if (this.transform != null)
                    {
                        this.Emitter.Trasnform = this.transform.Matrix;
                    }
                    else
                    {
                        this.Emitter.Trasnform = SharpDX.Matrix.Identity;
                    }


                    return this.Emitter.Properties.Enabled && this.resource != null;
                };
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // The checks are independent rather than else-if, so an instance implementing both
            // interfaces clears or fills both fields; IRenderableControllerObject instances are
            // accepted by the handler but not stored.
            if (instance is ISdfResource)
            {
                this.resource = null;
            }
            if (instance is ITransformObject)
            {
                this.transform = null;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISdfResource)
            {
                this.resource = (ISdfResource)instance;
            }
            if (instance is ITransformObject)
            {
                this.transform = (ITransformObject)instance;
            }
        }
    }
}
