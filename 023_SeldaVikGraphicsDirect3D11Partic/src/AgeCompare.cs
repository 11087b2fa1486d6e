/*
 * Selects particles by age on the GPU. Apply picks a compute shader variant from the shared
 * AgeCompareShaders collection, based on Mode and on whether a selection already exists. It then
 * uploads the reference value into a constant buffer bound at compute slot 0 and dispatches over
 * all particles through the selector context. ReferenceValue only changes the CPU-side copy in
 * bufferData, so a new value reaches the GPU on the next Apply.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	
	public class AgeCompare : IParticleSelector, IDisposable {
		
		public enum CompareMode {
			Younger,
			Older
		}

		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private AgeCompareShaders shaders;
		private data bufferData;
		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// Defaults to Younger, the first enum value, so the older variant is used only when Mode
		/// is set explicitly.
		/// </summary>
		public CompareMode Mode;

		public float ReferenceValue {
			set { bufferData.referenceValue = value; }
		}

		#region IParticleSelector
		public string Name {
			get { return "Age Compare"; }
		}
		public bool Enabled { get; set; }

		public BindingRequirements? BindingRequirements {
			get { return new BindingRequirements(ParticleAttribute.Age, ParticleAttribute.None, true); }
		}
		public AgeCompare(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<AgeCompareShaders>(SchaderCollectionStorage.Default);
			this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
		}
		/// <summary>
		/// The shader must be set and the buffer attached before DispatchAll, or the dispatch runs
		/// with whatever compute state and slot 0 buffer were bound before.
		/// </summary>
		public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext) {
			if(Mode == CompareMode.Younger) {
				graphicsContext.SetComputeState(shaders.GetShaderYounder(selectorContext.HasSelection));
			} else {
				graphicsContext.SetComputeState(shaders.GetShaderOlder(selectorContext.HasSelection));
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
			public float referenceValue;
		}
	}
}
