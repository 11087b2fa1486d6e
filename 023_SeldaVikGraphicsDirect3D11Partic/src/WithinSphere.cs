/*
 * Selects particles by position against a sphere. Apply picks the compute variant for the current
 * selection state, uploads the sphere into a constant buffer bound at compute slot 0 and
 * dispatches over all particles. Setting Sphere only changes the CPU copy, so a new sphere reaches
 * the GPU on the next Apply.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

using DXV3 = SharpDX.Vector3;
using DXV4 = SharpDX.Vector4;
using DXQ4 = SharpDX.Quaternion;
using DXM = SharpDX.Matrix;
using DXR3 = SharpDX.Ray;
using DXC4 = SharpDX.Color4;
using DXB3 = SharpDX.BoundingBox;
using DXBS = SharpDX.BoundingSphere;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	
	public class WithinSphere : IParticleSelector, IDisposable {
		
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private WithinSphereShaders shaders;
		private data bufferData;
		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// Write-only; until it is set, the uploaded sphere is the default struct, with zero radius
		/// at the origin.
		/// </summary>
		public DXBS Sphere {
			set { bufferData.sphere = value; }
		}

		#region IParticleSelector
		public string Name {
			get { return "Within Sphere"; }
		}
		public bool Enabled { get; set; }

		public BindingRequirements? BindingRequirements {
			get { return new BindingRequirements(ParticleAttribute.Position, ParticleAttribute.None, true); }
		}
		public WithinSphere(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<WithinSphereShaders>(SchaderCollectionStorage.Default);
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
		}
		public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext) {
			graphicsContext.SetComputeState(shaders.GetShader(selectorContext.HasSelection));
			graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
			graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);
			selectorContext.DispatchAll(graphicsContext);
		}
		#endregion
		#region IDisposable
		public void Dispose() {
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			cbuffer.Dispose();
		}
		#endregion
		
		/// <summary>
		/// Sequential with 4-byte packing, so the SharpDX BoundingSphere, a Vector3 center followed
		/// by a float radius, is uploaded as 16 contiguous bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		
		private struct data {
			public DXBS sphere;
		}
	}
}
