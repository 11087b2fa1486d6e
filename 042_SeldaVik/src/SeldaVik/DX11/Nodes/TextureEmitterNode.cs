/*
 * Wraps a TextureEmitter as a scene-graph node driven by a connected resource object and five
 * parameters. InitializeBehaviour builds the emitter, registers the resource handler, hooks the
 * sink events and creates the parameters. Each time it runs, the UpdateProperties delegate copies
 * the parameters and the resource's texture into the emitter's properties. Without a connected
 * resource the delegate returns false before touching any property.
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
        Name = "TextureEmitter",
        Category = "Particles",
        SubCategory = "Emitters", 
        SystemName = "flt.dx11.sg.particles.emit.texture")]
    public class TextureEmitterNode : AbstractParticleEmitterNode<TextureEmitter>
    {
        IResourceObject resource;

        INodeParameter<bool> enabled;
        INodeParameter<int> count;
        INodeParameter<float> threshold;
        INodeParameter<float> zscale;
        INodeParameter<float> zcenter;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new TextureEmitter();
            this.Emitter.Initialize(device, ShaderManager.Instance);

            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += this.Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += this.Sink_SubObjectDisconnected;

            this.enabled = this.Container.CreateParameter<bool>("Enabled", true);
            this.count = this.Container.CreateParameter<int>("Count", 32);
            this.threshold = this.Container.CreateParameter<float>("Threshold", 0.5f);
            // Z Center and Z Scale default to 0.5 and 0 and are copied to the emitter unchanged.
            this.zcenter = this.Container.CreateParameter<float>("Z Center", 0.5f);
            this.zscale = this.Container.CreateParameter<float>("Z Scale", 0.0f);

            this.Emitter.UpdateProperties = () =>
            {
                // The early return leaves the previous property values, the old texture among
                // them, in place.
                if (this.resource == null)
                    return false;

                this.resource.Update(null, null);

                TextureEmitter.TextureEmitterProperties p = this.Emitter.Properties;
                p.Count = this.count.Value;
                p.Enabled = this.enabled.Value;
                // The resource's Resource is cast to IDxTexture2D; a resource of another type
                // throws InvalidCastException here.
                p.Texture = (IDxTexture2D)this.resource.Resource;
                p.Threshold = this.threshold.Value;
                p.ZCenter = this.zcenter.Value;
                p.ZScale = this.zscale.Value;

                // Returns the Enabled parameter alone, since the resource is known to be non-null
                // at this point.
                return this.enabled.Value;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnection clears the resource, whichever instance it was.
            this.resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The cast assumes every connected sub-object implements IResourceObject, the one
            // handler type registered here; another type would throw InvalidCastException.
            this.resource = (IResourceObject)instance;
        }
    }
}
