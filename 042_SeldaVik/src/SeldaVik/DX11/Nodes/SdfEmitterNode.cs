/*
 * Wraps an SdfEmitter as a scene-graph node fed by a distance-volume resource and an optional
 * transform. InitializeBehaviour builds the emitter, registers handlers for SDF resources,
 * transforms and renderable controllers, exposes the emitter's properties through the container
 * and installs the UpdateProperties delegate. On each call the delegate refreshes the connected
 * resource, hands its distance volume and the transform, or identity, to the emitter, and allows
 * emission only while Enabled is set and a resource is connected.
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
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.Rendering.Shapes;

    using Nodes;

    [SceneGraphNode(
        Name = "SdfEmitter",
        Category = "Particles",
        SubCategory = "Emitters", 
        SystemName = "flt.dx11.sg.particles.emit.sdf")]
    public class SdfEmitterNode : AbstractParticleEmitterNode<SdfEmitter>
    {
        ISdfResource resource;
        ITransformObject transform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new SdfEmitter();
            this.Emitter.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<ISdfResource>(false);
            this.Container.AddHandler<ITransformObject>(false);
            // Renderable controllers are accepted as a handler type, but the sink handlers here
            // store nothing for them.
            this.Container.AddHandler<IRenderableControllerObject>(false);
            this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            this.Container.RegisterProperties<SdfEmitter.SdfEmitterProperties>(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                SdfEmitter.SdfEmitterProperties p = this.Emitter.Properties;
                // Enabled is assigned from itself, so its value is whatever was set through the
                // registered properties.
                p.Enabled = this.Emitter.Properties.Enabled;
                if (this.resource != null)
                {
                    this.resource.Update(null, null);
                    // After a disconnect the emitter keeps the last volume, but the delegate
                    // returns false while the resource is null.
                    this.Emitter.Volume = (FeralTic.DX11.IDxTexture3D)this.resource.DistanceVolume;
                }

                if (this.transform != null)
                {
                    this.Emitter.Trasnform = this.transform.Matrix;
                }
                else
                {
                    // Without a connected transform identity is set on every call, so a
                    // disconnected transform does not linger.
                    this.Emitter.Trasnform = Matrix.Identity;
                }

                return this.Emitter.Properties.Enabled && this.resource != null;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // The type checks pick which field to clear, so disconnecting a transform leaves the
            // SDF resource in place and the reverse.
            if (instance is ISdfResource)
            {
                this.resource = null;
            }

            if (instance is ITransformObject)
            {
                this.transform = null;
            }
        }

        private void Sink_SubObjectConnected(object instance)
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
