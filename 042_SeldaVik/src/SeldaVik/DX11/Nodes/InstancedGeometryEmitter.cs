/*
 * Emits particles from a geometry placed at the instances of a second, source particle system,
 * through the InstancedGeometryEmitter compute shader. The node assigns Geometry and the source
 * Particles. DoEmit reads the source's position, velocity and, when present, color buffers as
 * shader views. The particles argument is the target, whose buffers are written through unordered
 * views. Two random offsets into a fixed table, built once in OnInitialize, vary on each emit, and
 * LerpVelocity and VertexScaling go straight to the shader.
 */
using System;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX;
using SharpDX.Direct3D11;

using EvveTo;
using EvveTo.Particles;

using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.Nodes
{
	public class InstancedGeometryEmitter : AbstractParticleEmitter<InstancedGeometryEmitter.InstancedGeometryEmitterProperties>
	{
		DX11StructuredBuffer randomindices;
		int[] randomarray;
		
		StructuredGeometry geometry;
		public StructuredGeometry Geometry
		{
			get { return this.geometry; }
			set { this.geometry = value; }
		}
		
		/// <summary>
		/// Source system read as instances. It is separate from DoEmit's particles parameter, which
		/// is the system being written.
		/// </summary>
		ParticleSystem particles;
		public ParticleSystem Particles
		{
			get
			{
				return particles;
			}
			set
			{
				this.particles = value;
			}
		}
		
		protected override String ShaderName
		{
			get
			{
				return "InstancedGeometryEmitter";
			}
		}
		
		public override bool IsIndirect
		{
			get
			{
				return false;
			}
		}
		
		Random r = new Random();
		
		public InstancedGeometryEmitter()
		{
			this.Properties = new InstancedGeometryEmitterProperties();
		}
		
		/// <summary>
		/// Disposes any earlier table before building a new 65536-entry one on the current device.
		/// </summary>
		private void UpdateBuffers()
		{
			if (randomindices != null)
			{
				randomindices.Dispose();
				randomindices = null;
			}
				
				randomarray = new int[65536];
				RandomGenerator.GenerateInt(randomarray, 56, 0, 512000);
				randomindices = DX11StructuredBuffer.CreateImmutable<int>(this.device, randomarray);
		}
		
		protected override void OnInitialize()
		{
			this.UpdateBuffers();
		}
		
		protected override int DoEmit(RenderContext context, ParticleSystem particles)
		{
			// Only a missing geometry returns early. Geometry.Indices and Particles are used below
			// without checks, so both must be set before an emit.
			if (this.Geometry == null) return 0;
		
			// There are three cases. A target without color runs Emit. A target with color copies
			// each color from the source's color buffer when the source has one (EmitColorBuffer),
			// and otherwise writes the uniform Properties.Color (EmitColor).
			if (particles.Properties.EnableColor)
			{
				if (Particles.Properties.EnableColor)
				{
					this.ShaderInstance.SelectTechnique("EmitColorBuffer");
					this.ShaderInstance.SetBySemantic("INSTANCECOLORBUFFER", Particles.ColorBuffer.ShaderView);
				}
				else
				{
					this.ShaderInstance.SelectTechnique("EmitColor");
					this.ShaderInstance.SetBySemantic("EMITCOLOR", new Color4((Vector4)Properties.Color));
				}
					
				// Both color techniques write through the target's color buffer, so this binding
				// is shared after the inner branch.
				this.ShaderInstance.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
			}
			else
				this.ShaderInstance.SelectTechnique("Emit");
			
			this.ShaderInstance.SetBySemantic("VELOCITYSCALE", Properties.VelocityScale);
			
			this.ShaderInstance.SetBySemantic("VERTEXSCALING", Properties.VertexScaling);
			
			this.ShaderInstance.SetBySemantic("GEOMETRYINDEXCOUNTERBUFFER", Geometry.Indices.IndexCountBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("GEOMETRYPOSITIONBUFFER", Geometry.Vertices.PositionBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("GEOMETRYINDEXBUFFER", Geometry.Indices.IndexReadBuffer.ShaderView);
			
			this.ShaderInstance.SetBySemantic("INSTANCEPOSITIONBUFFER", Particles.PositionBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("INSTANCEVELOCIYBUFFER", Particles.VelocityBuffer.ShaderView);
			// The source's EmittedCount, not its capacity, is passed as the instance count.
			this.ShaderInstance.SetBySemantic("INSTANCECOUNT", Particles.EmittedCount);
			
			this.ShaderInstance.SetBySemantic("RANDOMBUFFER", randomindices.ShaderView);
			this.ShaderInstance.SetBySemantic("RANDOMCOUNT", randomindices.ElementCount);
			// Two separate draws from 0 to 499999, so RANDOMOFFSET and RANDOMINSTANCEOFFSET
			// usually differ on each emit.
			this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
			this.ShaderInstance.SetBySemantic("RANDOMINSTANCEOFFSET", r.Next(500000));
			this.ShaderInstance.SetBySemantic("LERPVELOCITY", Properties.LerpVelocity);
			
			this.ShaderInstance.SetBySemantic("PARTICLEOFFSET", particles.CurrentEmitOffset);
			this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.ParticleCount);
			this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);
			
			this.ShaderInstance.SetBySemantic("RWINITIALPOSITIONBUFFER", particles.InitialPositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", particles.PositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWVELOCITYBUFFER", particles.VelocityBuffer.UnorderedView);
			
			
			// Rounded up to groups of 32; for example Count 100 gives (100+31)/32 = 4 groups.
			int dis = (Properties.Count + 31) / 32;
			
			this.ShaderInstance.ApplyPass(context,0);
			((DeviceContext)context.Context).Dispatch(dis,1,1);
			
			context.CleanUpCS();
			
			// Reports Count, independent of the source's EmittedCount.
			return Properties.Count;
		}
		
		/// <summary>
		/// Filled by the node each update. LerpVelocity and VertexScaling are not set in the
		/// constructor and start at 0f; the node supplies 0 and 1 through its parameters.
		/// </summary>
		public class InstancedGeometryEmitterProperties : ParticleEmitterProperties
		{
			int count;			
			float velocityscale;
			float vellerp;
			Color4 color;
			float scaling;
			
			public int Count
			{
				get { return this.count; }
				set { this.count = value; }
			}
			
			public float VelocityScale
			{
				get { return this.velocityscale; }
				set { this.velocityscale = value; }
			}
			
			public float LerpVelocity
			{
				get { return this.vellerp; }
				set { this.vellerp = value; }
			}
			
			public Color4 Color
			{
				get { return this.color; }
				set { this.color = value; }
			}
			
			public float VertexScaling
			{
				get { return this.scaling; }
				set { this.scaling = value; }
			}
			
			public InstancedGeometryEmitterProperties()
			{
				VelocityScale = 1f;
				Color = SharpDX.Color4.White;
			}
		}
	}
}
