/*
 * Scene-graph node for an InstancedGeometryEmitter that accepts two connections, a compute
 * geometry and a particle system. It sorts each connect or disconnect event by the interface the
 * instance implements. Its UpdateProperties callback copies five parameters into the emitter. Only
 * when both links exist does it refresh both objects and pass their geometry and particle system
 * on. The return value depends on Enabled and the geometry link alone.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
	[SceneGraphNode(Name="InstancedGeometryEmitter", Category="Particles", SubCategory="Emitters", SystemName="flt.dx11.sg.particles.emit.instgeometry")]
	public class InstancedGeometryEmitterNode: AbstractParticleEmitterNode<InstancedGeometryEmitter>
	{
		IComputeGeometryObject resource;
		IParticleSystemObject particles;
		
		INodeParameter<int> count;
		INodeParameter<float> velscale;
		INodeParameter<float> vellerp;
		INodeParameter<float> scaling;
		INodeParameter<SharpDX.Color4> emitcolor;
		
		
		protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
		{
			this.Emitter = new InstancedGeometryEmitter();
			Emitter.Initialize(device, ShaderManager.Instance);
			
		
			// Two handler types are registered, one for each link the callbacks below track.
			Container.AddHandler<IComputeGeometryObject>(false);
			Container.AddHandler<IParticleSystemObject>(false);
			
			this.Container.Sink.SubObjectConnected+=Sink_SubObjectConnected;
			this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
			
			this.count = this.Container.CreateParameter<int>("Count", 32);
			this.velscale = this.Container.CreateParameter<float>("Velocity Scale", 1f);
			this.vellerp = this.Container.CreateParameter<float>("Velocity Lerp", 0f);
			this.scaling = this.Container.CreateParameter<float>("Vertex Saling", 1f);
			this.emitcolor = Container.CreateParameter<SharpDX.Color4>("Color", SharpDX.Color4.White);
			
			this.Emitter.UpdateProperties = () => {
				
				var p = this.Emitter.Properties;
				
				p.Color = this.emitcolor.Value;
				p.Count = this.count.Value;
				p.VelocityScale = this.velscale.Value;
				p.LerpVelocity = this.vellerp.Value;
				p.VertexScaling = this.scaling.Value;
				// Enabled keeps the emitter's own value; no Enabled parameter exists on this node.
				p.Enabled = this.Emitter.Properties.Enabled;
				

				// Both objects are refreshed before their outputs are read. With either link
				// missing, the emitter keeps whatever Geometry and Particles it was last given.
				if (this.resource!= null && this.particles!=null)
				{
					this.resource.Update(null, null);
					this.particles.Update(null,null);
					this.Emitter.Geometry = this.resource.Geometry;
					this.Emitter.Particles = this.particles.Particles;
				}
				
				return this.Emitter.Properties.Enabled && this.resource != null;
			};
		}

		void Sink_SubObjectDisconnected(object instance)
		{
			// Each check runs on its own, so an instance implementing both interfaces clears both
			// links.
			if (instance is IComputeGeometryObject)
			{
				this.resource = null;
			}
			
			if (instance is IParticleSystemObject)
			{
				this.particles = null;
			}
		}

		

		void Sink_SubObjectConnected(object instance)
		{
			// Same type tests as on disconnect; an instance of neither type changes nothing.
			if (instance is IComputeGeometryObject)
			{
				resource = (IComputeGeometryObject)instance;
			}
			
			if (instance is IParticleSystemObject)
			{
				particles = (IParticleSystemObject)instance;
			}
		}
		


	}
}
