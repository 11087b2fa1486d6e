/*
 * Wraps the one compute shader from BuildVertexConnections.fx. VertexConnectionsBuilder gets it
 * through CS() and binds it before its per-face dispatch.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("Build vertex connection", SchaderCollectionStorage.PreferShared)]
    public class BuildVertexConnectionShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/BuildVertexConnections.fx", "CS", ShaderByteCodeType.ComputeShader)]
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
