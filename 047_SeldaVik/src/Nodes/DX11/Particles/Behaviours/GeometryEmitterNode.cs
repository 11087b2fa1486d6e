/*
 * Initial-state behaviour node that wraps SetOrigin and feeds it geometry from a connected
 * IComputeGeometryObject. Sink events store or clear the connected geometry. Each call to the
 * behaviour's UpdateProperties delegate refreshes that geometry, passes its position and
 * vertex-count buffers to SetOrigin together with a transform matrix (identity when no transform
 * is connected), and reports whether the behaviour should run.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Nodes.DX11.Particles.Behaviours
{
    [SceneGraphNode(Name = "GeometryInitial", Category = "Particles", SubCategory = "Behaviours", SystemName = "flt.dx11.sg.particles.initial.geometry")]
    public class GeometryEmitterNode : AbstractParticleBehaviourNode<SetOrigin>
    {

        #region Handlers

        /// <summary>
        /// Connected geometry source. It is set and cleared only by the sink events below, and
        /// stays null while nothing is connected.
        /// </summary>
        private IComputeGeometryObject resource;

        private GenericHandler<ITransformObject> transform;

        #endregion

        #region Implementation

        protected override void InitializeBehaviour(RenderDevice device)
        {           
            this.Behaviour = new SetOrigin();
            this.Behaviour.Initialize(device, EffectManager.Instance);

            this.Container.AddHandler<IComputeGeometryObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Optional transform lookup. When it has no interface, Matrix.Identity is used
            // instead.
            this.transform = new GenericHandler<ITransformObject>(this.Container, null);

            // Exposes SetOrigin's own properties, including Enabled, as node parameters.
            this.Container.RegisterProperties(this.Behaviour.Properties);
            this.Behaviour.UpdateProperties = () =>
            {
                var properties = this.Behaviour.Properties;
                if (this.resource != null)
                {
                    // The geometry is updated before its buffers are read, so SetOrigin receives
                    // the current positions and count.
                    this.resource.Update(null, null);                    
                    this.Behaviour.NewPositionBuffer = this.resource.Geometry.Vertices.PositionBuffer;
                    this.Behaviour.CountBuffer = this.resource.Geometry.Vertices.VertexCountBuffer;
                    this.Behaviour.Transform = this.transform.HasInterface ? this.transform.Interface.Matrix : Matrix.Identity;
                }
                // Returns true only when the behaviour is enabled and a geometry source is
                // connected. Without geometry, the buffers are left unset and the behaviour is
                // reported as not ready.
                return this.Behaviour.Properties.Enabled && this.resource != null;
            };            
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                // Dropping the reference makes the next UpdateProperties call return false.
                this.resource = null;
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                this.resource = (IComputeGeometryObject)instance;
            }
        }

        #endregion
    }
}
