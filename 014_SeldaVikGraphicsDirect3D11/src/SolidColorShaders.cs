/*
 * Holds a camera-transform vertex shader and two SolidColor.fx pixel shaders. GetPipelineState
 * pairs the vertex shader with the PS_Constant shader and returns the vertex shader's binding
 * context. Both pixel shaders are also exposed as properties for callers that build their own
 * pipelines. Dispose disposes all three shaders.
 */
using System;
using SD = System.Drawing;
using SharpDX;
using SharpDX.DXGI;
using SD11 = SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Default Shaders", SchaderCollectionStorage.PreferIsolated)]
	public sealed class SolidColorShaders : System.IDisposable {
		const string baseVS = "/fx/base/VS/";
		const string basePS = "/fx/base/PS/";

		[ShaderDescriptor(baseVS+"/TransformCamera.fx", "VS_Position", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext	transformPositionVS;

		[ShaderDescriptor(basePS+"/SolidColor.fx", "PS_Constant", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps_solid_color;
		
		[ShaderDescriptor(basePS+"/SolidColor.fx", "PS_Vertex_Constant_Multiply", ShaderByteCodeType.PixelShader)]
		PixelShaderResource				ps_solid_color_vertex;


		/// <summary>
		/// These return the fields themselves, so callers share shaders that this class's Dispose
		/// will dispose; within this class, ps_solid_color_vertex is used only through its
		/// property.
		/// </summary>
		public PixelShaderResource PS_Solid_Color			=> ps_solid_color;
		public PixelShaderResource PS_Solid_Color_Vertex	=> ps_solid_color_vertex;


		public PipelineState GetPipelineState (out GeometryBindingContext bindingContext) {
			bindingContext = transformPositionVS.BindingContext;
			return PipelineState.VSPS( transformPositionVS.VertexShader, ps_solid_color );
		}
		

		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref transformPositionVS);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_solid_color);
			SeldaVik.Core.Utilities.SafeDispose(ref ps_solid_color_vertex);
		}
	}
}
