/*
 * Wraps the one compute shader from MoveVertex.fx. OffsetVertices gets it through CS() before its
 * per-vertex dispatch.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("Offset Vertex", SchaderCollectionStorage.PreferShared)]
    public class OffsetVertexShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/MoveVertex.fx", "CS", ShaderByteCodeType.ComputeShader)]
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
