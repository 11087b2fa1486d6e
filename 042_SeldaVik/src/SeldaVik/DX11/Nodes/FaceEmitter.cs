/*
 * Emits particles on the GPU from the faces of a connected structured geometry, through the
 * FaceEmitter compute shader. The owning node sets Geometry and fills Properties. OnInitialize
 * uploads a fixed table of random integers once. Each DoEmit binds the geometry buffers, that
 * table with a fresh offset, and the target particle system's write buffers, then dispatches
 * enough thread groups to cover Count emitters. FaceEmitterProperties holds the count, velocity
 * scale and color that DoEmit reads.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using EvveTo;
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Maths;

namespace SeldaVik.DX11.Nodes
{
	public class FaceEmitter : AbstractParticleEmitter<FaceEmitter.FaceEmitterProperties>
	{
		/// <summary>
		/// Immutable GPU copy of randomarray. UpdateBuffers builds it and every emit binds it as
		/// RANDOMBUFFER.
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
				return "FaceEmitter";
			}
		}
		
		public override bool IsIndirect
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// One Random per emitter, used to draw a new RANDOMOFFSET on each DoEmit, from 0 up to
		/// 499999.
		/// </summary>
		Random r = new Random();
		
		public FaceEmitter()
		{
			this.Properties = new FaceEmitterProperties();
		}
		private void UpdateBuffers()
		{
			// The previous buffer is disposed first, so a repeated call replaces it rather than
			// keeping two GPU resources.
			if (randomindices != null)
			{
				randomindices.Dispose();
				randomindices = null;
			}
				
				// The table has 65536 entries; RANDOMCOUNT later passes this element count to the
				// shader.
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
			// Without a geometry or an index set, nothing is bound or dispatched and 0 is reported
			// as emitted.
			if (this.Geometry == null) return 0;
			if (this.Geometry.Indices == null) return 0;
			
			// Color is written only when the target particle system keeps a color buffer.
			// Otherwise the plain Emit technique runs and Properties.Color is ignored.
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
			this.ShaderInstance.SetBySemantic("RANDOMOFFSET", r.Next(500000));
			
			this.ShaderInstance.SetBySemantic("PARTICLEOFFSET", particles.CurrentEmitOffset);
			this.ShaderInstance.SetBySemantic("PARTICLECOUNT", particles.ParticleCount);
			this.ShaderInstance.SetBySemantic("EMITTERCOUNT", this.Properties.Count);
			
			this.ShaderInstance.SetBySemantic("RWINITIALPOSITIONBUFFER", particles.InitialPositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", particles.PositionBuffer.UnorderedView);
			this.ShaderInstance.SetBySemantic("RWVELOCITYBUFFER", particles.VelocityBuffer.UnorderedView);
			
			
			// Ceiling division into groups of 32: Count 32 gives 1 group, Count 33 gives 2, and
			// Count 0 gives 0, so no threads run.
			int dis = (Properties.Count + 31) / 32;
			
			this.ShaderInstance.ApplyPass(context,0);
			((DeviceContext)context.Context).Dispatch(dis,1,1);
			
			context.CleanUpCS();
			
			// Reports three times Count as emitted; with Count 32 the result is 96.
			return Properties.Count * 3;
		}
		
		
		/// <summary>
		/// Values the node copies in before each emit. VelocityScale starts at 1, Color at white
		/// and Count at 0.
		/// </summary>
		public class FaceEmitterProperties : ParticleEmitterProperties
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
			
			public FaceEmitterProperties()
			{
				VelocityScale = 1f;
				Color = SharpDX.Color4.White;
			}
		}
		
	}
}
