/*
 * Feeds a TextureFullEmitter from a connected resource object and five node parameters. Unlike the
 * nodes that register their properties, this one keeps the parameters on the node itself. On every
 * call, UpdateProperties first refreshes the resource, then copies each parameter value and the
 * resource's texture into the emitter properties. Connect and disconnect events decide which
 * resource object is used.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNodeAttribute(SystemName = "flt.dx11.sg.particles.emit.fulltexture", Category = "Particles", SubCategory = "Emitters", Name = "FullTextureEmit")]
    public class TextureFullEmitterNode : AbstractParticleEmitterNode<TextureFullEmitter>
    {
        private IResourceObject resource;

        private SeldaVik.API.INodeParameter<bool> enabled;
        private SeldaVik.API.INodeParameter<float> threshold;
        private SeldaVik.API.INodeParameter<float> zscale;
        private SeldaVik.API.INodeParameter<float> zcenter;
        private SeldaVik.API.INodeParameter<float> coverage;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new TextureFullEmitter();
            Emitter.Initialize(device, EffectManager.Instance);

            Container.AddHandler<IResourceObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Values reach the emitter only through UpdateProperties, so a change to any parameter
            // takes effect on the next update and not immediately.
            enabled = Container.CreateParameter<bool>("Enabled", true);
            threshold = Container.CreateParameter<float>("Threshold", 0.5f);
            zcenter = Container.CreateParameter<float>("Z Center", 0.5f);
            zscale = Container.CreateParameter<float>("Z Scale", 0.0f);
            coverage = Container.CreateParameter<float>("Coverage", 1.0f);

            Emitter.UpdateProperties = () =>
            {
                // With no resource, there is no emit and no parameter copy.
                if (resource == null)
                    return false;

                resource.Update(null, null);
                var props = Emitter.Properties;

                props.Enabled = enabled.Value;
                props.Texture = (IDxTexture2D)resource.Resource;
                props.Threshold = threshold.Value;
                props.ZCenter = zcenter.Value;
                props.ZScale = zscale.Value;
                props.Coverage = coverage.Value;

                // Returns the same Enabled value that was just written to props.
                return enabled.Value;
            };
        }

        /// <summary>
        /// Any disconnect clears the resource, and a connect keeps the newest object.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            resource = (IResourceObject)instance;
        }
    }
}
