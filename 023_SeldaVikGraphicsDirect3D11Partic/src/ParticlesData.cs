using System;
using DXS = SharpDX;
using DXM = SharpDX.Matrix;
using DXR3 = SharpDX.Ray;
using DXC3 = SharpDX.Color3;
using DXC4 = SharpDX.Color4;
using DXV3 = SharpDX.Vector3;
using DXV4 = SharpDX.Vector4;
using DXQ4 = SharpDX.Quaternion;

namespace SeldaVik.Graphics.Direct3D11.Particles {
	/// <summary>
	/// Commonly used constant values
	/// </summary>
	public static class Consts {
		/// <summary>
		/// Thread group size used by behaviour compute shaders.
		/// </summary>
		public const int BehaviourGroupSize = 128;
		public const string BaseParticlesPath = "/fx/particles/";
		public const string BaseEmitterPath = "/fx/particles/emitters/";
		public const string BaseInitializerPath = "/fx/particles/initializers/";
		public const string BaseBehaviourPath = "/fx/particles/behaviours/";
		public const string BaseColliderPath = "/fx/particles/colliders/";
		public const string BaseSelectorPath = "/fx/particles/selectors/";
		public const string BaseForceBehaviourPath = "/fx/particles/behaviours/force/";
		public const string BasePostIntegrateBehaviourPath = "/fx/particles/behaviours/postintegrate/";
		public const string BasePreIntegrateBehaviourPath = "/fx/particles/behaviours/preintegrate/";
		/// <summary>
		/// These slot numbers must match the register indices declared in the shaders; some write
		/// and read slots share a number on purpose across different binding types.
		/// </summary>
		public const int CollisionSettingsConstantBufferSlot = 4;
		public const int CollisionBufferReadSlot = 115;
		public const int CollisionBufferWriteSlot = 7;
		public const int SelectionCountBufferReadSlot = 113;
		public const int SelectionBufferReadSlot = 114;
		public const int SelectionBufferWriteSlot = 7;
		public const int EmitDataSlot = 11;
		public const int RegionInfoSlot = 10;
	}
	
	/// <summary>
	/// Determines the kind of data per attribute <see cref="ParticleAttribute"/>
	/// </summary>
	public enum StructuredDataKind {
		Fixed,
		Composite,
		Buffer,
		BufferComposite
	}

	/// <summary>
	/// Determines which attributes to expect, this is fixed per system per generator
	/// </summary>
	[Flags]
	public enum ParticleAttribute {
		/// <summary>
		/// These are bit flags, so attributes can be combined into a mask; each value must stay a
		/// distinct power of two.
		/// </summary>
		None              = 0,
		Position          = 1 << 0,
		Velocity          = 1 << 1,
		Force             = 1 << 2,
		Color             = 1 << 3,
		Age               = 1 << 4,
		Size              = 1 << 5,
		Normals           = 1 << 6,
		TexCoords         = 1 << 7,
		EmitterID         = 1 << 8,
		CollisionData     = 1 << 9,
		Mass              = 1 << 10,
		InitialPosition   = 1 << 11,
		TargetPosition    = 1 << 12,
		Custom            = 1 << 13,
		Flex_Density          = 1 << 14,
		Flex_Smooth_Position  = 1 << 15,
		Flex_Aniso1           = 1 << 16,
		Flex_Aniso2           = 1 << 17,
		Flex_Aniso3           = 1 << 18,
		Flex_Neighbour        = 1 << 19,
		Flex_Neighbour_Count  = 1 << 20,
		Flex_Neighbour_Api_To_Int  = 1 << 21,
		Flex_Neighbour_Int_To_Api  = 1 << 22
	}

	/// <summary>
	/// Various informations shared by all/most particle behaviours
	/// </summary>
	public interface IParticleDataStore {
		bool HasAttribute(ParticleAttribute attribute);
		/// <summary>
		/// Returns a reading view for the current attribute read slot
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		StructuredBufferReadView GetReadView(ParticleAttribute attribute);

		/// <summary>
		/// Returns a writing view for the current attribute write slot
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		StructuredBufferWriteView GetWriteView(ParticleAttribute attribute);
	}
}
