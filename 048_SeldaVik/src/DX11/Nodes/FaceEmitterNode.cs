/*
 * Scene-graph node that wraps a FaceEmitter. It creates the emitter on the render device, accepts
 * one compute-geometry input through the container's sink, and exposes four parameters: Enabled,
 * Count, Velocity Scale and Color. Before each emit, the UpdateProperties callback copies the
 * parameter values into the emitter's properties. It also refreshes the connected geometry and
 * hands it to the emitter. The callback's result allows emission only while the node is enabled
 * and geometry is connected.
 */
using SDX=SharpDX;

using FeralTic.DX11;
using SeldaVik.Core.DX11.Geometry;

using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using SeldaVik.DX11;
using SeldaVik.Core.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNode(Name = "FaceEmitter", SystemName = "flt.dx11.sg.particles.emit.faceemit", Category = "Particles", SubCategory = "Emitters")]
    public class FaceEmitterNode : AbstractParticleEmitterNode<FaceEmitter>
    {
        /// <summary>
        /// The connected geometry object. The sink events set it and clear it, and null means no
        /// input.
        /// </summary>
        IComputeGeometryObject resource;

        SeldaVik.API.INodeParameter<bool> enabled;
        SeldaVik.API.INodeParameter<int> count;
        SeldaVik.API.INodeParameter<float> velscale;
        SeldaVik.API.INodeParameter<SDX.Color4> emitcolor;

        protected override void InitializeBehaviour(RenderDevice device)
        {
            this.Emitter = new FaceEmitter();
            this.Emitter.Initialize(device,EffectManager.Instance);
            // Registers the single geometry input type that the sink reports through the events
            // below.
            this.Container.AddHandler<IComputeGeometryObject>(false);


            var sink = this.Container.Sink;

            sink.SubObjectConnected += Sink_SubObjectConnected;
            sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            enabled = this.Container.CreateParameter("Enabled", true);
            // The node starts Count at 32, although the emitter's own properties default to 0.
            count = this.Container.CreateParameter("Count", 32);
            velscale = this.Container.CreateParameter("Velocity Scale", 1.0f);
            emitcolor = this.Container.CreateParameter("Color", SDX.Color4.White);




            // Runs before each emit and returns whether the emitter should run this time.
            this.Emitter.UpdateProperties = () =>
            {
                var p = this.Emitter.Properties;
                p.Enabled = enabled.Value;
                p.Color = emitcolor.Value;
                p.Count = count.Value;
                p.VelocityScale = velscale.Value;
                p.Enabled = this.Emitter.Properties.Enabled;
                if(this.resource != null)
                {
                    // Updates the geometry object before its Geometry is read, so the emitter gets
                    // the current buffers.
                    resource.Update(null, null);
                    this.Emitter.Geometry = resource.Geometry;
                }
                // When no geometry is connected, this returns false even if Enabled is on, and the
                // emitter keeps whatever Geometry it was last given.
                return this.Emitter.Properties.Enabled && this.resource != null;
            };
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
           // Clears the input whichever instance was disconnected.
           this.resource=null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The cast throws InvalidCastException if the connected object is not an
            // IComputeGeometryObject.
            this.resource = (IComputeGeometryObject) instance;
        }
    }
}
