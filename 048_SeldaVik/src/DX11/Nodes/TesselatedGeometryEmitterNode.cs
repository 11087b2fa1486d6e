/*
 * Scene-graph node that owns a TesselatedGeometryEmitter and feeds it on each update. It creates
 * and initializes the emitter, registers its properties on the container, and installs a callback
 * that copies the connected compute geometry and transform into the emitter. Emission runs only
 * while a geometry is connected and the properties are enabled.
 */
using SharpDX;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Interfaces;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11;

using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "TesselatedEmitter", Category = "Particles", SubCategory = "Emitters", SystemName = "flt.dx11.sg.particles.emit.tessgeometry")]
    public class TesselatedGeometryEmitterNode : AbstractParticleEmitterNode<TesselatedGeometryEmitter>
    {


        /// <summary>
        /// These handlers expose a connected input, and each read of Interface below is guarded by
        /// HasInterface.
        /// </summary>
        GenericHandler<IComputeGeometryObject> geometry;
        GenericHandler<ITransformObject> transform;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new TesselatedGeometryEmitter();
            this.Emitter.Initialize(device, EffectManager.Instance);

            this.geometry = new GenericHandler<IComputeGeometryObject>(Container);
            this.transform = new GenericHandler<ITransformObject>(Container);

            // This registers the same properties object that the emitter reads when it emits, so
            // changes made through the container reach it directly.
            this.Container.RegisterProperties(this.Emitter.Properties);

            this.Emitter.UpdateProperties = () =>
            {
                var props = Emitter.Properties;

                if (geometry.HasInterface)
                {
                    // The geometry is updated first so that the Geometry read on the next line is
                    // current.
                    geometry.Interface.Update(null, null);
                    this.Emitter.Geometry = geometry.Interface.Geometry;
                    // Without a transform input, the identity matrix is used.
                    this.Emitter.Transform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity; ;

                }

                // Returns false when no geometry is connected, even if Enabled is true, and in
                // that case Geometry keeps its last assigned value.
                return (Emitter.Properties.Enabled && geometry.HasInterface);
            };
        }
    }




}
