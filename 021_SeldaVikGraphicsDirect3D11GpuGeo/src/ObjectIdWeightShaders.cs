/*
 * Two compute shaders from ObjectIdWeight.fx: CS_Vertex for the per-vertex path and CS_Face for
 * the per-face path. Each has a matching accessor, and Dispose releases both.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    [ShaderCollection("ObjectId to weight", SchaderCollectionStorage.PreferShared)]
    public class ObjectIdWeightShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/ObjectIdWeight.fx", "CS_Vertex", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs_vertex;

		[ShaderDescriptor("/fx/modifiers/ObjectIdWeight.fx", "CS_Face", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource cs_face;

		public void Dispose()
		{
			SafeDispose(ref cs_vertex);
			SafeDispose(ref cs_face);
		}

		public ComputeShaderResource CS_Vertex()
		{
			return cs_vertex;
		}

		public ComputeShaderResource CS_Face()
		{
			return cs_face;
		}
	}
}
