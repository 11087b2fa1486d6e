/*
 * Two scene-graph nodes, one wrapping a SphereEmitter and one a PositionEmitter. They differ in
 * how the spawn area is given: a radius for the sphere and a per-axis position deviation for the
 * other. Neither needs a connection. Each creates its own Enabled, count, position, velocity,
 * color and seed parameters. Its UpdateProperties callback copies every value into the emitter's
 * Properties on each call and returns the Enabled value directly.
 */
using SharpDX;
using SharpDX.Direct3D11;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.Nodes
{
	[SceneGraphNode(Name="SphereEmitter", Category="Particles", SubCategory="Emitters", SystemName="flt.dx11.sg.particles.emit.sphere")]
	public class RandomSphereEmitterNode: AbstractParticleEmitterNode<SphereEmitter>
	{
		/// <summary>
		/// Exposed as a parameter, so Properties.Enabled is overwritten from it on every update.
		/// </summary>
		protected INodeParameter<bool> enabled;
		

		INodeParameter<int> count;
		INodeParameter<Vector3> position;
		INodeParameter<float> radius;
		INodeParameter<Vector3> velocity;
		INodeParameter<Vector3> velocitydev;
		INodeParameter<Color4> emitcolor;

		/// <summary>
		/// Fixed Seed, Position Seed and Velocity Seed are passed to the emitter unchanged; both
		/// seeds default to 0.
		/// </summary>
		INodeParameter<bool> fixedSeed;
		INodeParameter<int> pSeed;
		INodeParameter<int> vSeed;
		
		protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
		{
			this.Emitter = new SphereEmitter();
			// The emitter is initialised on the given device before any parameter exists, so the
			// callback set below can read every parameter.
			this.Emitter.Initialize(device, ShaderManager.Instance);
			
			this.enabled = this.Container.CreateParameter<bool>("Enabled", true);
			
			this.count = this.Container.CreateParameter<int>("Count", 32);
			// Defaults are a spawn centre 5 units up the Y axis, radius 0.5, initial velocity -0.2
			// along Y with 0.01 deviation per axis, and Count 32.
			this.position = this.Container.CreateParameter<Vector3>("Position", new Vector3(0.0f,5.0f,0.0f));
			this.radius = this.Container.CreateParameter<float>("Radius", 0.5f);
			this.velocity = this.Container.CreateParameter<Vector3>("Velocity", new Vector3(0,-0.2f,0));
			this.velocitydev = this.Container.CreateParameter<Vector3>("Velocity Deviation", new Vector3(0.01f,0.01f,0.01f));
			this.emitcolor = this.Container.CreateParameter<Color4>("Color", Color4.White);
			
			this.fixedSeed = Container.CreateParameter<bool>("Fixed Seed", false);
			this.pSeed = Container.CreateParameter<int>("Position Seed", 0);
			this.vSeed = Container.CreateParameter<int>("Velocity Seed", 0);
			
			// Reads every parameter afresh on each call, so edits take effect at the next update.
			// The result is just the Enabled parameter.
			this.Emitter.UpdateProperties = () => {
				
				var p = this.Emitter.Properties;
				
				p.Color = this.emitcolor.Value;
				p.Count = this.count.Value;
				p.Position = this.position.Value;
				
				p.Enabled = this.enabled.Value;
			
				p.Position = this.position.Value;
				p.Radius = this.radius.Value;
				p.Velocity = this.velocity.Value;
				p.VelocityDeviation = this.velocitydev.Value;
				
				p.FixedSeed = this.fixedSeed.Value;
				p.PositionSeed = this.pSeed.Value;
				p.VelocitySeed = this.vSeed.Value;
				
				return this.Emitter.Properties.Enabled;
			};
		}
	}
	
	[SceneGraphNode(Name="RandomEmitter", Category="Particles", SubCategory="Emitters", SystemName="flt.dx11.sg.particles.emit.random")]
	public class RandomEmitterNode: AbstractParticleEmitterNode<PositionEmitter>
	{
		/// <summary>
		/// Same role as in the sphere node: it drives Properties.Enabled on every update.
		/// </summary>
		protected INodeParameter<bool> enabled;

		
		INodeParameter<int> count;
		INodeParameter<Vector3> position;
		INodeParameter<Vector3> positiondev;
		INodeParameter<Vector3> velocity;
		INodeParameter<Vector3> velocitydev;
		INodeParameter<Color4> emitcolor;

		INodeParameter<bool> fixedSeed;
		INodeParameter<int> pSeed;
		INodeParameter<int> vSeed;
		
		protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
		{
			// The emitter is set up on the device before its parameters are created, in the same
			// order as the sphere node.
			this.Emitter = new PositionEmitter();
			this.Emitter.Initialize(device, ShaderManager.Instance);
			
			this.enabled = this.Container.CreateParameter<bool>("Enabled", true);
			
			this.count = this.Container.CreateParameter<int>("Count", 32);
			this.position = this.Container.CreateParameter<Vector3>("Position", new Vector3(0.0f,5.0f,0.0f));
			// Position Deviation takes the place of the sphere node's Radius, with a default of
			// 0.2 on each axis.
			this.positiondev = this.Container.CreateParameter<Vector3>("Position Deviation", new Vector3(0.2f,0.2f,0.2f));
			this.velocity = this.Container.CreateParameter<Vector3>("Velocity", new Vector3(0,-0.2f,0));
			this.velocitydev = this.Container.CreateParameter<Vector3>("Velocity Deviation", new Vector3(0.01f,0.01f,0.01f));
			this.emitcolor = this.Container.CreateParameter<Color4>("Color", Color4.White);
			
			 fixedSeed = Container.CreateParameter<bool>("Fixed Seed", false);
			 pSeed = Container.CreateParameter<int>("Position Seed", 0);
			 vSeed = Container.CreateParameter<int>("Velocity Seed", 0);
			
			// Mirrors the sphere node's callback with PositionDeviation in place of Radius. Every
			// call copies all values and returns the Enabled parameter.
			this.Emitter.UpdateProperties = () => {
				
				var p = this.Emitter.Properties;
				
				p.Color = this.emitcolor.Value;
				p.Count = this.count.Value;
				p.Position = this.position.Value;
				
				p.Enabled = this.enabled.Value;
			
				p.Position = this.position.Value;
				p.PositionDeviation = this.positiondev.Value;
				p.Velocity = this.velocity.Value;
				p.VelocityDeviation = this.velocitydev.Value;
				p.FixedSeed = this.fixedSeed.Value;
				p.PositionSeed = this.pSeed.Value;
				p.VelocitySeed = this.vSeed.Value;
				
				return this.Emitter.Properties.Enabled;
			};
		}
	}
}
