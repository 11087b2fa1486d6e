/*
 * Selects particles by their collision data. Apply picks one compute variant from
 * CollisionDataSelectorShaders using the has-collided test and the selection flag, plus the count
 * comparison when EnableCollisionCountTest is set. It then uploads ReferenceValue to constant
 * buffer slot 0 and dispatches over all particles. The public fields and setter only change
 * CPU-side state, so every change takes effect on the next Apply.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	
	public class CollisionDataSelector : IParticleSelector, IDisposable {
		
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private CollisionDataSelectorShaders shaders;
		private data bufferData;
		private DynamicConstantBuffer cbuffer;
		/// <summary>
		/// Defaults to No and GreaterThan. With EnableCollisionCountTest false,
		/// CollisionCountTestMode plays no part in choosing the shader, though ReferenceValue is
		/// still uploaded.
		/// </summary>
		public CollisionDataSelectorShaders.HasCollidedTest HasColliderTestMode = CollisionDataSelectorShaders.HasCollidedTest.No;
		public CollisionDataSelectorShaders.CollisionCountCompare CollisionCountTestMode = CollisionDataSelectorShaders.CollisionCountCompare.GreaterThan;
		
		public bool EnableCollisionCountTest;

		/// <summary>
		/// Write-only and 0 until set; it is copied into bufferData, the only field of the uploaded
		/// constant buffer.
		/// </summary>
		public int ReferenceValue {
			set { bufferData.referenceValue = value; }
		}

		#region IParticleSelector
		public bool Enabled { get; set; }
		public string Name {
			get { return "Collision Data"; }
		}

		public BindingRequirements? BindingRequirements {
			get { return new BindingRequirements(ParticleAttribute.CollisionData, ParticleAttribute.None, true); }
		}
		public CollisionDataSelector(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CollisionDataSelectorShaders>(SchaderCollectionStorage.Default);
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
		}
		public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext) {
			if(!EnableCollisionCountTest) {
				graphicsContext.SetComputeState(shaders.GetShaderWithoutCount(selectorContext.HasSelection, HasColliderTestMode));
			} else {
				graphicsContext.SetComputeState(shaders.GetShaderWithCount(selectorContext.HasSelection, HasColliderTestMode, CollisionCountTestMode));
			}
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
		
		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct data {
			public int referenceValue;
		}
	}
}
