using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Shared shader for vertex normals, entry point CS_Uniform in ComputeNormals.fx.
    /// </summary>
    [ShaderCollection("vertex normals", SchaderCollectionStorage.SharedCollection)]
    public class GenerateVertexNormalsShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/ComputeNormals.fx", "CS_Uniform", ShaderByteCodeType.CompilationTarget_cs_5_0)]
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
