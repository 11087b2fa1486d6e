/*
 * Selects particles by emitter id. Apply picks the equal or not-equal compute variant for the
 * current selection state and uploads ReferenceValue into a constant buffer bound at compute slot
 * 0. It then dispatches over all particles through the selector context. ReferenceValue only
 * updates the CPU copy in bufferData, so a new value reaches the GPU on the next Apply.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

using DXM = SharpDX.Matrix;
using DXR3 = SharpDX.Ray;
using DXB3 = SharpDX.BoundingBox;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	
	public class EmitterID : IParticleSelector, IDisposable {
		
		public enum CompareMode {
			Equal,
			NotEqual
		}
		
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private EmitterIDShaders shaders;
		private data bufferData;
		private DynamicConstantBuffer cbuffer;

		/// <summary>
		/// Defaults to Equal; any value other than Equal takes the not-equal variant.
		/// </summary>
		public CompareMode Mode;

		public int ReferenceValue {
			set { bufferData.referenceValue = value; }
		}

		#region IParticleSelector
		public bool Enabled { get; set; }
		public string Name {
			get { return "Emitter Id"; }
		}

		public BindingRequirements? BindingRequirements {
			get { return new BindingRequirements(ParticleAttribute.EmitterID, ParticleAttribute.None, true); }
		}
		public EmitterID(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<EmitterIDShaders>(SchaderCollectionStorage.Default);
			cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
		}
		public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext) {
			if(Mode == CompareMode.Equal) {
				graphicsContext.SetComputeState(shaders.GetShaderEqual(selectorContext.HasSelection));
			} else {
				graphicsContext.SetComputeState(shaders.GetShaderNotEqual(selectorContext.HasSelection));
			}
			// Written after the shader is chosen and before DispatchAll, so the dispatch sees this
			// call's ReferenceValue rather than an earlier one.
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
