using SeldaVik.Core.Graphics;
using System;
using static SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
	/// <summary>
	/// Apply curve
	/// </summary>
	[ShaderCollection("Apply Curve", SchaderCollectionStorage.Default)]
	public class ApplyCurveShaders : IDisposable
	{
		/// <summary>
		/// Buffer is expected to be single float - will output single float
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Single", ShaderByteCodeType.ComputeShader)]
		private ComputeShaderResource csfloat;

		/// <summary>
		/// Buffer is expected to be two floats - will output first float
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Single", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float2")]
		private ComputeShaderResource csfloat2;

		/// <summary>
		/// Buffer is expected to be single float4 - will output first float
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//buffers/processors/ApplyCurve.fx", "CS_Apply_Single", ShaderByteCodeType.ComputeShader)]
		[ShaderMacro("DATATYPE", "float4")]
		private ComputeShaderResource csfloat4;

		/// <summary>
		/// Float input, float output.
		/// </summary>
		public ComputeShaderResource CS1D
		{
			get => csfloat;
		}
		/// <summary>
		/// Float2 input; only the first component is written out.
		/// </summary>
		public ComputeShaderResource CS2D
		{
			get => csfloat2;
		}
		/// <summary>
		/// Float4 input; only the first component is written out.
		/// </summary>
		public ComputeShaderResource CS4D
		{
			get => csfloat4;
		}

		/// <summary>
		/// Each resource is disposed on its own, so a null field does not stop the others from
		/// being released.
		/// </summary>
		public void Dispose()
		{
			SafeDispose(ref csfloat);
			SafeDispose(ref csfloat2);
			SafeDispose(ref csfloat4);
		}
	}
}
