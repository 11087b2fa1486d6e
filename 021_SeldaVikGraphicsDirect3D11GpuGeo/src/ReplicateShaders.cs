/*
 * Two compute shaders from Replicate.fx, one for vertices and one for indices. They are public
 * fields rather than accessors, and Dispose releases both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("Replicate", SchaderCollectionStorage.PreferShared)]
    public class ReplicateShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/Replicate.fx", "CS_Vertices", ShaderByteCodeType.ComputeShader)]
		public ComputeShaderResource cs_vertices;

		[ShaderDescriptor("/fx/modifiers/Replicate.fx", "CS_Indices", ShaderByteCodeType.ComputeShader)]
		public ComputeShaderResource cs_indices;

		public void Dispose()
		{
			SafeDispose(ref cs_vertices);
			SafeDispose(ref cs_indices);
		}
	}
}
