/*
 * Declares the contracts the particle system's GPU stages implement: emitters, emitter result
 * handlers, behaviours, colliders and an integrator. Each comes with a context that exposes a
 * resource binder and dispatch calls. The count handler is the shared piece that holds particle
 * counts, emit data, and dispatch and draw calls, and the behaviour context hands it out alongside
 * slot and size information. The file also declares the behaviour and collider kinds and the
 * layout of per-collider GPU data.
 */
using System;
using System.Runtime.InteropServices;
using SeldaVik.Core;
using DXS = SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	
	public interface IParticleCountHandler : IDisposable {
		bool IsFull { get; }
		ParticleEmitData GetEmitData(Direct3D11GraphicsContext graphicsContext);
		void ResetCounter(Direct3D11GraphicsContext graphicsContext);
		void ResetFrame(Direct3D11GraphicsContext graphicsContext);
		void Attach(Direct3D11GraphicsContext graphicsContext);
		void DispatchAll(Direct3D11GraphicsContext graphicsContext);
		void DispatchEmitted(Direct3D11GraphicsContext graphicsContext);
		void DrawPoints(Direct3D11GraphicsContext graphicsContext);
		void DrawGeometry(Direct3D11GraphicsContext graphicsContext, Geometry geometry);

		void CopyEmitCount(Direct3D11GraphicsContext graphicsContext, SharpDX.Direct3D11.Buffer destinationBuffer, int destinationOffset);
		
		Dispatcher GetDispatcherForEmitted();
	}

	/// <summary>
	/// Determines in which order behaviour is to occur
	/// </summary>
	public enum ParticleBehaviourKind {
		PostEmitInitializer,
		ForceField,
		PreIntegrate,
		PostIntegrate
	}

	public enum ColliderKind {
		Plane,
		Sphere
	}
	public interface IParticleEmitter {
		string Name { get; }
		ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext);
	}
	/// <summary>
	/// One method per way an emitter can report its output: it did not run, a fixed element count,
	/// a writable view, or a buffer with an offset.
	/// </summary>
	public interface IParticleEmitterResultHandler {
		void HandleDidNotRun(Direct3D11GraphicsContext context);
		void HandleStaticResult(Direct3D11GraphicsContext context, uint elementCount);
		void HandleUavResult(Direct3D11GraphicsContext context, StructuredBufferWriteView uav);
		void HandleBuffer(Direct3D11GraphicsContext context, SharpDX.Direct3D11.Buffer buffer, int offset);
	}
	public interface IParticleBehaviour {
		bool Enabled { get; }
		string Name { get; }
		BindingRequirements? BindingRequirements { get; }
		ParticleBehaviourKind Kind { get; }

		void Apply(Direct3D11GraphicsContext graphicsContext, IParticleBehaviourContext behaviourContext);
	}
	public interface IParticleBehaviourContext {
		bool ApplyOnSelection { get; }
		int MaxParticleCount { get; }
		ParticlesResourceBinder ResourceBinder { get; }
		IParticleCountHandler CountHandler { get; }
		int StartReadSlot { get; }
		int StartWriteSlot { get; }
		void DispatchAll(Direct3D11GraphicsContext graphicsContext);
		void DispatchEmitted(Direct3D11GraphicsContext graphicsContext);
	}
	public interface IParticleCollider {
		bool Enabled { get; }
		string Name { get; }
		void Apply(Direct3D11GraphicsContext graphicsContext, IParticleColliderContext colliderContext);
	}
	public interface IParticleColliderContext {
		ParticlesResourceBinder ResourceBinder { get; }
		void DispatchAll(Direct3D11GraphicsContext graphicsContext);
	}
	public interface IParticleIntegrator {
		/// <summary>
		/// Receives the collider list passed as enabledColliders and the frame's time step
		/// alongside the behaviour context.
		/// </summary>
		void Integrate(Direct3D11GraphicsContext graphicsContext, ParticleBehaviourContext behaviourContext, System.Collections.Generic.List<IParticleCollider> enabledColliders, float deltaTime);
	}
	/// <summary>
	/// Size forces the struct to (16 + 1) * 4 = 68 bytes although its fields take 4 + 12 + 4 = 20,
	/// so the remainder is padding in any array or buffer built from it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = ((16 + 1) * 4))]
    public struct colliderInfoInternal{
    	public float distanceToCollider;
    	public DXS.Vector3 colliderNormal;
    	public float colliderRestitution;
    }
}
