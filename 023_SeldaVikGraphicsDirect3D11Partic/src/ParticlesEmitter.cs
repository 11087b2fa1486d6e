using System.Runtime.InteropServices;
using DXS = SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	/// <summary>
	/// Determines what algo to use when emitting the particles
	/// PerSecond -> does accumulation and thus relies on DeltaTime
	/// PerFrame  -> emits set amount of particles every frame
	/// </summary>
	public enum EmitterRate {
		PerFrame,
		PerSecond
	}

	/// <summary>
	/// Needed to run emit algorithms on the GPU
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ParticleEmitData{
		/// <summary>
		/// How many particles are to be emitted
		/// </summary>
		public uint EmitCount;
		/// <summary>
		/// Maximum allowed particles
		/// </summary>
		public uint MaxParticles;
		/// <summary>
		/// Gets ignored in most cases, needed for multi emitter systems implementation
		/// </summary>
		public uint EmitOffset;
		/// <summary>
		/// For performance purposes, we dont need to check whole buffers for particles to dispatch on
		/// instead we just check this frames emitted ones
		/// </summary>
		public uint ThisFrameCount;
		/// <summary>
		/// Where these particles start
		/// </summary>
		public uint ThisFrameStartOffset;
		/// <summary>
		/// Needed on cpu side for alignment purposes
		/// </summary>
		DXS.Vector3 dummy;
	}
    /// <summary>
    /// Per-particle collision record read by CollisionDataSelector; its field order must match the
    /// shader's struct.
    /// </summary>
    public struct CollisionDataInternal{
    	/// <summary>
    	/// This is stored as int and not bool so it keeps a 4-byte size on the GPU.
    	/// </summary>
    	public int hasCollided;
    	public DXS.Vector3 collisionPosition;
    	public uint collisionCount;
    	public DXS.Vector3 collisionReflection;
    }
}
