/*
 * Declares plain data types for sphere and triangle-mesh shapes, a mesh handle, and solver
 * callback stages.
 */
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
	public struct SphereGeometry
	{ 
		public float radius;
	}

	public struct TriangleMeshGeometry
	{
		public Vector3 scale;
		public TriangleMeshId id;
	}

	public enum SolverCallbackStage
	{
		IterationStart = 0,
		IterationEnd,
		SubstepBegin,
		SubstepEnd,
		UpdateEnd,
		/// <summary>
		/// StageCount comes after the last stage, so its value, 5, equals the number of real
		/// stages.
		/// </summary>
		StageCount,
	}

	public struct TriangleMeshId
	{
		public uint Id;
	}
}
