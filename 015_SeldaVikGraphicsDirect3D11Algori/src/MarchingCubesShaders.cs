/*
 * Holds the five compute shaders of the marching cubes pipeline, each field tagged with the effect
 * file, entry point and stage it comes from. MarchingCubes fetches them through the accessor
 * methods in the order clear counter, generate vertices, generate indices, build dispatch,
 * generate normals.
 */
using System;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Graphics.ShaderByteCodeType;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	[ShaderCollection("Marchind cubes", SchaderCollectionStorage.Default)]
	public class MarchingCubesShaders:IDisposable
	{
		/// <summary>
		/// All five entry points come from the same effect file.
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//meshing/MarchingCubes.fx", "CS_ClearCounter", ComputeShader)]
		private ComputeShaderResource clearCounter;


		[ShaderDescriptor("/fx/algorithms//meshing/MarchingCubes.fx", "CS_GenerateVertices", ComputeShader)]
		private ComputeShaderResource generateVertices;



		[ShaderDescriptor("/fx/algorithms//meshing/MarchingCubes.fx",
			"CS_GenerateIndices", ComputeShader)]
		private ComputeShaderResource generateIndices;


		[ShaderDescriptor("/fx/algorithms//meshing/MarchingCubes.fx",
			"CS_GenerateNormals", ComputeShader)]
		private ComputeShaderResource generateNormals;


		[ShaderDescriptor("/fx/algorithms//meshing/MarchingCubes.fx",
			"CS_BuildDispatch", ComputeShader)]
		private ComputeShaderResource buildDispatch;



		// Parts
		public ComputeShaderResource ClearCounter()
		{
			return clearCounter;
		}

		public ComputeShaderResource GenerateVertices()
		{
			return generateVertices;
		}

		public ComputeShaderResource GenerateIndices()
		{
			return generateIndices;
		}

		public ComputeShaderResource GenerateNormals()
		{
			return generateNormals;
		}

		public ComputeShaderResource BuildDispatch()
		{
			return buildDispatch;
		}



		/// <summary>
		/// Disposes all five shaders, so any MarchingCubes still using this collection must be
		/// finished first.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref clearCounter);
			Utilities.SafeDispose(ref generateVertices);
			Utilities.SafeDispose(ref generateIndices);
			Utilities.SafeDispose(ref generateNormals);
			Utilities.SafeDispose(ref buildDispatch);
		}
	}
}
