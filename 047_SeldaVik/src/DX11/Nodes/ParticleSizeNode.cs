/*
 * Particle behaviour that scales particle size by age using a 1D curve texture. Camera and
 * resource objects arrive through the sink events and are held in two fields, and the
 * UpdateProperties callback reads them each time it runs, feeding the camera view (identity
 * without a camera) and the refreshed curve texture into the sizer's registered properties.
 */
using EvveTo.Particles;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "SizeByAge", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sizer")]
    public class ParticleSizeNode : AbstractParticleBehaviourNode<ParticleSizer>
    {
        private SeldaVik.DX11.Interfaces.ICameraObject camera;
        private SeldaVik.DX11.Interfaces.IResourceObject agetexture;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Behaviour = new ParticleSizer();
            Behaviour.Initialize(device, EffectManager.Instance);

            Container.AddHandler<SeldaVik.DX11.Interfaces.ICameraObject>(false);
            Container.AddHandler<SeldaVik.DX11.Interfaces.IResourceObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            Container.RegisterProperties<ParticleSizer.ParticleSizerProperties>(Behaviour.Properties, null, null);

            // Returns false whenever no resource is connected, so the behaviour reports off even
            // if its Enabled property is true; otherwise it returns that property.
            Behaviour.UpdateProperties = () =>
            {
                if (camera != null)
                {
                    Behaviour.Properties.ViewTransform = camera.Camera.View;
                }
                else
                {
                    Behaviour.Properties.ViewTransform = SharpDX.Matrix.Identity;
                }

                if (agetexture != null)
                {
                    // The resource is updated before its Resource is read so the texture is
                    // refreshed before use; the explicit cast throws InvalidCastException if the
                    // resource is not an IDxTexture1D.
                    agetexture.Update(null, null);

                    Behaviour.Properties.CurveTexture = (FeralTic.DX11.IDxTexture1D)agetexture.Resource;

                    return Behaviour.Properties.Enabled;
                }

                return false;
            };
        }

        /// <summary>
        /// Both checks run, so one instance implementing both interfaces fills both fields.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.Interfaces.ICameraObject)
            {
                this.camera = (SeldaVik.DX11.Interfaces.ICameraObject)instance;
            }
            if (instance is SeldaVik.DX11.Interfaces.IResourceObject)
            {
                this.agetexture = (SeldaVik.DX11.Interfaces.IResourceObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.Interfaces.ICameraObject)
            {
                this.camera = null;
            }
            if (instance is SeldaVik.DX11.Interfaces.IResourceObject)
            {
                this.agetexture = null;
            }
        }
    }
}
