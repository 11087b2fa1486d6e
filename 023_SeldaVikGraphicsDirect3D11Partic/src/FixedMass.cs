/*
 * Runs the mass selector compute shader over all particles, choosing the variant by whether a
 * selection already exists. Unlike the other selectors, it uploads no constant buffer. Apply only
 * sets the shader and dispatches, and Dispose only releases the shader collection.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	public class FixedMass : IParticleSelector, IDisposable {
		
		private readonly Direct3D11GraphicsDevice graphicsDevice;
		private FixedMassShaders shaders;

		#region IParticleSelector
		public bool Enabled { get; set; }
		public string Name {
			get { return "Fixed Mass"; }
		}

		/// <summary>
		/// Built anew on each read; Mass is the attribute it names.
		/// </summary>
		public BindingRequirements? BindingRequirements {
			get { return new BindingRequirements(ParticleAttribute.Mass, ParticleAttribute.None, true); }
		}
		public FixedMass(Direct3D11GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FixedMassShaders>(SchaderCollectionStorage.Default);
		}
		public void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext) {
			graphicsContext.SetComputeState(shaders.GetShader(selectorContext.HasSelection));
			selectorContext.DispatchAll(graphicsContext);
		}
		#endregion
		#region IDisposable
		public void Dispose() {
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
		#endregion
	}
}
