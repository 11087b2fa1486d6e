/*
 * Declares a shader collection of three compute shader variants compiled from the CS_Apply_Array
 * entry point of ApplyCurve.fx, which differ only in the DATATYPE macro: none, float2 and float4.
 * CS1D, CS2D and CS4D hand out the variants by component count, and Dispose releases all three.
 */
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Apply curve array
	/// </summary>
	[ShaderCollection("Apply Curve Array", SchaderCollectionStorage.Default)]
	public class ApplyCurveArrayShaders : IDisposable
	{
		/// <summary>
		/// Built with no DATATYPE macro, so the shader source's own default type applies.
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Array", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource csfloat;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Array", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float2")]
		private ComputeShaderResource csfloat2;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Array", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float4")]
		private ComputeShaderResource csfloat4;


		public ComputeShaderResource CS1D
		{
			get => csfloat;
		}
		public ComputeShaderResource CS2D
		{
			get => csfloat2;
		}
		public ComputeShaderResource CS4D
		{
			get => csfloat4;
		}

		public void Dispose()
		{
			SafeDispose(ref csfloat);
			SafeDispose(ref csfloat2);
			SafeDispose(ref csfloat4);
		}
	}
}
