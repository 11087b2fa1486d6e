/*
 * Emits Count particles per call from a connected structured geometry through the GeometryEmitter
 * compute shader. OnInitialize uploads a fixed table of random integers once. Each DoEmit binds
 * the geometry's index count, position and index buffers, that table with a new random offset, and
 * the target system's emit offset, capacity and write buffers. It picks a technique by whether the
 * target stores color and dispatches one group per 32 emitters. GeometryEmitterProperties holds
 * the count, velocity scale and color set by the owning node.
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
	public class GeometryEmitter : AbstractParticleEmitter<GeometryEmitter.GeometryEmitterProperties>
	{
		/// <summary>
		/// Immutable random table shared by every DoEmit on this emitter, recreated only through
		/// UpdateBuffers.
		/// </summary>
		DX11StructuredBuffer randomindices;
		int[] randomarray;
		
		StructuredGeometry geometry;
		public StructuredGeometry Geometry
		{
			get { return this.geometry; }
			set { this.geometry = value; }
		}
		
		protected override String ShaderName
		{
			get
			{
				return "GeometryEmitter";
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
		
		public GeometryEmitter()
		{
			this.Properties = new GeometryEmitterProperties();
		}
		private void UpdateBuffers()
		{
			// Disposes any earlier buffer before allocating, so reinitialising does not keep the
			// old one.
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
			// A missing geometry or index set returns 0 before any shader state is touched.
			if (this.Geometry == null) return 0;
			if (this.Geometry.Indices == null) return 0;
			
			// The color technique also needs the target's color buffer as a write view; without it
			// only positions and velocities are written.
			if (particles.Properties.EnableColor)
			{
				this.ShaderInstance.SelectTechnique("EmitColor");
				this.ShaderInstance.SetBySemantic("EMITCOLOR", new Color4((Vector4)Properties.Color));
				this.ShaderInstance.SetBySemantic("RWCOLORBUFFER", particles.ColorBuffer.UnorderedView);
			}
			else
				this.ShaderInstance.SelectTechnique("Emit");
			
			this.ShaderInstance.SetBySemantic("VELOCITYSCALE", Properties.VelocityScale);
			
			this.ShaderInstance.SetBySemantic("GEOMETRYINDEXCOUNTERBUFFER", Geometry.Indices.IndexCountBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("GEOMETRYPOSITIONBUFFER", Geometry.Vertices.PositionBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("GEOMETRYINDEXBUFFER", Geometry.Indices.IndexReadBuffer.ShaderView);
			this.ShaderInstance.SetBySemantic("RANDOMBUFFER", randomindices.ShaderView);
			this.ShaderInstance.SetBySemantic("RANDOMCOUNT", randomindices.ElementCount);
			// A different start offset into the same 65536-entry table on each emit, drawn from 0
			// to 499999.
			this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
			
			this.ShaderInstance.SetBySemantic("PARTICLEOFFSET", particles.CurrentEmitOffset);
			this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.ParticleCount);
			this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);
			
			this.ShaderInstance.SetBySemantic("RWINITIALPOSITIONBUFFER", particles.InitialPositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", particles.PositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWVELOCITYBUFFER", particles.VelocityBuffer.UnorderedView);
			
			
			// Rounds Count up to whole groups of 32; for example Count 70 gives (70+31)/32 = 3
			// groups.
			int dis = (Properties.Count + 31) / 32;
			
			this.ShaderInstance.ApplyPass(context,0);
			((DeviceContext)context.Context).Dispatch(dis,1,1);
			
			context.CleanUpCS();
			
			// Reports exactly Count as emitted, e.g. 32 with the node's default parameter.
			return Properties.Count;
		}
		
		/// <summary>
		/// Plain holder filled by the node each update. Defaults are VelocityScale 1, white Color
		/// and Count 0.
		/// </summary>
		public class GeometryEmitterProperties : ParticleEmitterProperties
		{
			int count;
			float velocityscale;
			Color4 color;
			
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
			public Color4 Color
			{
				get { return this.color; }
				set { this.color = value; }
			}
			
			public GeometryEmitterProperties()
			{
				VelocityScale = 1f;
				Color = SharpDX.Color4.White;
			}
		}
	}
}
