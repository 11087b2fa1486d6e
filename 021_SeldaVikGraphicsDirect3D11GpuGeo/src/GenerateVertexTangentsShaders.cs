/*
 * Wraps the one compute shader from the CS entry of ComputeTangents.fx. VertexTangentsGenerator
 * takes this set in its constructor.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("vertex tangents", SchaderCollectionStorage.PreferShared)]
    public class GenerateVertexTangentsShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/ComputeTangents.fx", "CS", ShaderByteCodeType.ComputeShader)]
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
