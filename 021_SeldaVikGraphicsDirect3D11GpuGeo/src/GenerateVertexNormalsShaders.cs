/*
 * Wraps the one compute shader from the CS_Uniform entry of ComputeNormals.fx.
 * VertexNormalsGenerator takes this set in its constructor.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("vertex normals", SchaderCollectionStorage.PreferShared)]
    public class GenerateVertexNormalsShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/ComputeNormals.fx", "CS_Uniform", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs;

		public void Dispose()
		{
			SafeDispose(ref cs);
		}

		public ComputeShaderResource CS()
		{
			return cs;
		}
	}
}
