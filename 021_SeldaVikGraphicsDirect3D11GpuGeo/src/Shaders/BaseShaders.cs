/*
 * Four compute shaders used by the geometry code. Two come from GenerateDispatchCalls.fx, a full
 * entry and an index-only one. Two come from TriangulateQuad.fx, the triangulation pass and an
 * index count update. Each has a plain accessor, and Dispose releases all four.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders
{
    public class BaseShaders : IDisposable
    {
		[ShaderDescriptor("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource generateDispatchCalls;

		[ShaderDescriptor("/fx/modifiers/GenerateDispatchCalls.fx", "CS_GenerateDispatchCalls_IndexOnly", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource generateDispatchCallsIndex;

		[ShaderDescriptor("/fx/modifiers/TriangulateQuad.fx", "CS", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource triangulateQuad; 

		[ShaderDescriptor("/fx/modifiers/TriangulateQuad.fx", "CS_UpdateIndexCount", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource quadUpdateIndex;

		public ComputeShaderResource GenerateDispatchCalls()
        {
			return generateDispatchCalls;
        }

		public ComputeShaderResource GenerateDispatchCallsIndex()
        {
			return generateDispatchCallsIndex;
        }

		public ComputeShaderResource TriangulateQuad()
        {
			return triangulateQuad;
		}

		/// <summary>
		/// Returns the CS_UpdateIndexCount entry of TriangulateQuad.fx, which is stored in
		/// quadUpdateIndex.
		/// </summary>
		public ComputeShaderResource UpdateIndexCount()
		{
			return quadUpdateIndex;
		}

		public void Dispose()
        {
			SafeDispose(ref generateDispatchCalls);
			SafeDispose(ref generateDispatchCallsIndex);
			SafeDispose(ref triangulateQuad);
			SafeDispose(ref quadUpdateIndex);
        }
	}
}
