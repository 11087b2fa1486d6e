/*
 * Defines the selector contract. A selector reports its name, enabled state and bindings, and
 * Apply runs it against a context that knows whether a selection exists.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles {
	public interface IParticleSelector {
		bool Enabled { get; }

		string Name { get; }
		BindingRequirements? BindingRequirements { get; }
		void Apply(Direct3D11GraphicsContext graphicsContext, IParticleSelectorContext selectorContext);
	}

	public interface IParticleSelectorContext {
		ParticlesResourceBinder ResourceBinder { get; }
		bool HasSelection { get; }
		void DispatchAll(Direct3D11GraphicsContext graphicsContext);
	}
}
