/*
 * Holds two compute shaders: the general vertex transform from TransformVertex.fx, used by
 * TransformVertices, and the LatLongToSpherical.fx pass, used by LatLongToSphere. Each has its own
 * accessor, and Dispose releases both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("Transform vertex", SchaderCollectionStorage.PreferShared)]
    public class TransformVertexShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/TransformVertex.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs;

		[ShaderDescriptor("/fx/modifiers/LatLongToSpherical.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs_latlong;

		public void Dispose()
		{
			SafeDispose(ref cs);
			SafeDispose(ref cs_latlong);
		}

		public ComputeShaderResource CS()
		{
			return cs;
		}

		public ComputeShaderResource CS_LatLong()
        {
			return cs_latlong;
        }
	}
}
