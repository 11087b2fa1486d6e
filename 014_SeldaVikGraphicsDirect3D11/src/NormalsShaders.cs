/*
 * Selects normal-visualisation pipelines from two parameters. The NormalSpace value picks a vertex
 * shader built with the NORMAL_SPACE_MODE macro range, and normalizeZeroOne picks one of two pixel
 * shader variants of the NORMALIZE_ZERO_ONE macro. GetPipelineState and GetPipelineState_Flat
 * index their own separate arrays in the same way; the flat pair comes from the VS_Flat and
 * PS_Normal_Flat entry points. Both methods also return the chosen vertex shader's binding
 * context.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Normals debug view", SchaderCollectionStorage.PreferShared)]
	public sealed class NormalsShaders : System.IDisposable {
		const string	baseVS = "/fx/base/VS/";
		const string	basePS = "/fx/base/PS/";

		/// <summary>
		/// Holds one entry per NormalSpace value, indexed by that value's integer.
		/// </summary>
		[ShaderDescriptor(baseVS+"/PassNormals.fx", "VS", ShaderByteCodeType.VertexShader)]
		[ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
		VertexShaderWithBindingContext[]	vertexShaders;

		[ShaderDescriptor(baseVS+"/PassNormals.fx", "VS_Flat", ShaderByteCodeType.VertexShader)]
		[ShaderEnumMacroRange("NORMAL_SPACE_MODE", typeof(NormalSpace))]
		VertexShaderWithBindingContext[]	vertexShaders_flat;

		/// <summary>
		/// Index 0 is used when normalizeZeroOne is false and index 1 when it is true.
		/// </summary>
		[ShaderDescriptor(basePS+"/PS_Normals.fx", "PS_Normal", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.Ternary)]
		PixelShaderResource[]				pixelShaders;

		[ShaderDescriptor(basePS+"/PS_Normals.fx", "PS_Normal_Flat", ShaderByteCodeType.PixelShader)]
		[ShaderBoolMacro("NORMALIZE_ZERO_ONE", ShaderBoolMacro.Mode.Ternary)]
		PixelShaderResource[]				pixelShaders_flat;
		

		public PipelineState GetPipelineState (NormalSpace normalSpace, bool normalizeZeroOne, out GeometryBindingContext bindingContext) {
			// The enum is used directly as an index, so a NormalSpace whose integer lies outside
			// vertexShaders throws IndexOutOfRangeException; for example, a value of 2 needs at
			// least three entries.
			int vsIdx = (int)normalSpace;
			int psIdx = normalizeZeroOne ? 1 : 0;

			bindingContext =  vertexShaders[vsIdx].BindingContext;
			return PipelineState.VSPS( vertexShaders[vsIdx].VertexShader, pixelShaders[psIdx] );
		}
		public PipelineState GetPipelineState_Flat (NormalSpace normalSpace, bool normalizeZeroOne, out GeometryBindingContext bindingContext) {
			int vsIdx = (int)normalSpace;
			int psIdx = normalizeZeroOne ? 1 : 0;

			bindingContext =  vertexShaders_flat[vsIdx].BindingContext;
			return PipelineState.VSPS( vertexShaders_flat[vsIdx].VertexShader, pixelShaders_flat[psIdx] );
		}

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDisposeAll(vertexShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(pixelShaders);
			SeldaVik.Core.Utilities.SafeDisposeAll(vertexShaders_flat);
			SeldaVik.Core.Utilities.SafeDisposeAll(pixelShaders_flat);
		}
	}
}
