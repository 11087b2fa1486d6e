/*
 * Scene-graph node that wraps a FaceEmitter and tracks one connected compute-geometry object
 * through the sink's connect and disconnect events. Its UpdateProperties callback copies the
 * Count, Velocity Scale and Color parameters into the emitter, refreshes the connected geometry
 * and hands it over. The callback answers true only while the emitter is enabled and a geometry is
 * connected.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
	[SceneGraphNode(Name="FaceEmitter", Category="Particles", SubCategory="Emitters", SystemName="flt.dx11.sg.particles.emit.faceemit")]
	public class FaceEmitterNode: AbstractParticleEmitterNode<FaceEmitter>
	{
		IComputeGeometryObject resource;
		
		INodeParameter<int> count;
		INodeParameter<float> velscale;
		INodeParameter<SharpDX.Color4> emitcolor;
		

		protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
		{
			this.Emitter = new FaceEmitter();
			
			Emitter.Initialize(device, ShaderManager.Instance);
			
		
			// Registers IComputeGeometryObject as the only handler type, which the unchecked cast
			// in Sink_SubObjectConnected depends on.
			Container.AddHandler<IComputeGeometryObject>(false);
			
			this.Container.Sink.SubObjectConnected+=Sink_SubObjectConnected;
			this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
			
			this.count = this.Container.CreateParameter<int>("Count", 32);
			this.velscale = this.Container.CreateParameter<float>("Velocity Scale", 1f);
			this.emitcolor = this.Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color4.White);
			
			
			this.Emitter.UpdateProperties = () => {
				
				var p = this.Emitter.Properties;
				
				p.Color = this.emitcolor.Value;
				p.Count = this.count.Value;
				p.VelocityScale = this.velscale.Value;
				// Enabled keeps the emitter's own value; this node creates no Enabled parameter.
				p.Enabled = this.Emitter.Properties.Enabled;
				

				if (this.resource!= null)
				{
					this.resource.Update(null, null);
					this.Emitter.Geometry = this.resource.Geometry;
				}
				
				return this.Emitter.Properties.Enabled && this.resource != null;
			};
		}

		void Sink_SubObjectDisconnected(object instance)
		{
			// Clears the link whatever instance arrives. Emitter.Geometry is not cleared and keeps
			// the last geometry handed to it.
			this.resource = null;
		}

		

		void Sink_SubObjectConnected(object instance)
		{
			// Any instance that is not an IComputeGeometryObject would throw InvalidCastException
			// here.
			resource = (IComputeGeometryObject)instance;
		}
		


	}
}
