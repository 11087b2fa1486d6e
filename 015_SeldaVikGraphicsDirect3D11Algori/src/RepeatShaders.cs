/*
 * Groups four compute shader variants compiled from the CS entry point of Repeat.fx: one without a
 * DATATYPE macro and three with it set to float2, float3 and float4. CS1D to CS4D expose them by
 * component count, and Dispose releases all four.
 */
using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Repeat buffer - can operate on 1/2/3/4d values
	/// </summary>
	[ShaderCollection("Repeat", SchaderCollectionStorage.Default)]
	public class RepeatShaders : IDisposable
	{
		/// <summary>
		/// Built without the DATATYPE macro, unlike the three variants below, so the shader's own
		/// default type is used.
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource csfloat;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float2")]
		private ComputeShaderResource csfloat2;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float3")]
		private ComputeShaderResource csfloat3;

		[ShaderDescriptor("/fx/algorithms//buffers/processors/Repeat.fx", "CS", ShaderByteCodeType.ComputeShader)]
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
		public ComputeShaderResource CS3D
		{
			get => csfloat3;
		}
		public ComputeShaderResource CS4D
		{
			get => csfloat4;
		}

		public void Dispose()
		{
			SafeDispose(ref csfloat);
			SafeDispose(ref csfloat2);
			SafeDispose(ref csfloat3);
			SafeDispose(ref csfloat4);
		}
	}
}
