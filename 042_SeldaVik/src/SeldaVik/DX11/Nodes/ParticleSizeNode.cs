/*
 * Feeds a ParticleSizer behaviour with a view matrix from an optional camera and a 1D curve
 * texture from a connected resource. InitializeBehaviour creates the behaviour, registers camera
 * and resource handlers, exposes the sizer's properties on the container and installs an update
 * delegate. The connection handlers store or clear the objects that the delegate reads. The
 * texture is required, while the camera is optional.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SeldaVik.DX11.Interfaces;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using System.Reflection;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "Sizer", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.fx.sizer")]
    public class ParticleSizeNode : AbstractParticleBehaviourNode<ParticleSizer>
    {
        ICameraObject camera;
        IResourceObject agetexture;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Behaviour = new ParticleSizer();
            this.Behaviour.Initialize(device, ShaderManager.Instance);
            this.Container.AddHandler<ICameraObject>(false);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // Only the properties that pass EvveToAllowProperty are registered on the container.
            this.Container.RegisterProperties<ParticleSizer.ParticleSizerProperties>(this.Behaviour.Properties,
                (PropertyInfo pi) => pi.EvveToAllowProperty(),
                null);



            this.Behaviour.UpdateProperties = delegate()
            {
                // ViewTransform is set on every run, even when the delegate then returns false
                // because no texture is connected.
                if (this.camera != null)
                {
                    this.Behaviour.Properties.ViewTransform = camera.Camera.View;
                }
                else
                {
                    this.Behaviour.Properties.ViewTransform = Matrix.Identity;
                }
                if (this.agetexture != null)
                {
                    // The resource is refreshed before Resource is cast to IDxTexture1D. A
                    // resource of another type makes the cast throw InvalidCastException.
                    this.agetexture.Update(null, null);
                    this.Behaviour.Properties.CurveTexture =(IDxTexture1D) this.agetexture.Resource;

                    return this.Behaviour.Properties.Enabled;
                }
                else
                {
                    return false;
                }
            };
        }




        void Sink_SubObjectConnected(object instance)
        {
            // Both tests always run, so an object that is both a camera and a resource sets both
            // fields.
            if (instance is ICameraObject)
            {
                this.camera = (ICameraObject)instance;
            }
            if (instance is IResourceObject)
            {
                this.agetexture = (IResourceObject)instance;
            }

        }

        /// <summary>
        /// Fields are cleared by interface type, so disconnecting any camera or resource nulls the
        /// stored one.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ICameraObject)
            {
                this.camera = null;
            }
            if (instance is IResourceObject)
            {
                this.agetexture = null;
            }
        }
    }

}
