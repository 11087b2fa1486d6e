/*
 * Provides object-ID pipelines for three ways of drawing geometry. Single, AttributeObject and
 * InstancedConstantColor each take a different vertex shader from ObjectIDVS.fx and pair it with
 * the same ObjectID.fx pixel shader. Each also returns its vertex shader's binding context through
 * an out parameter. Dispose disposes the shared pixel shader once, alongside the three vertex
 * shaders.
 */
using System;
using SD = System.Drawing;
using SharpDX;
using SharpDX.DXGI;
using SD11 = SharpDX.Direct3D11;

using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11 {
	[ShaderCollection("Object ID", SchaderCollectionStorage.PreferShared)]
	public sealed class ObjectIDShaders : System.IDisposable {
		const string		baseVS = "/fx/base/VS/";
		const string		basePS = "/fx/base/PS/";

		[ShaderDescriptor(baseVS+"/ObjectIDVS.fx", "VS_Single", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext		singleVS;

		[ShaderDescriptor(baseVS+"/ObjectIDVS.fx", "VS_Attribute", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext		attributeVS;

		[ShaderDescriptor(baseVS+"/ObjectIDVS.fx", "VS_Instanced", ShaderByteCodeType.VertexShader)]
		VertexShaderWithBindingContext		instancedVS;

		/// <summary>
		/// Shared by all three pipelines, so replacing it changes the output of every method in
		/// this class.
		/// </summary>
		[ShaderDescriptor(basePS+"/ObjectID.fx", "PS", ShaderByteCodeType.PixelShader)]
		PixelShaderResource					ps;

		public PipelineState Single (out GeometryBindingContext bindingContext) {
			// Taking both the binding context and the shader from singleVS keeps the geometry
			// layout the caller binds in step with the shader returned.
			bindingContext = singleVS.BindingContext;
			return PipelineState.VSPS( singleVS.VertexShader, ps );
		}

		public PipelineState AttributeObject (out GeometryBindingContext bindingContext) {
			bindingContext = attributeVS.BindingContext;
			return PipelineState.VSPS( attributeVS.VertexShader, ps );
		}

		/// <summary>
		/// The binding context and the vertex shader both come from the instanced shader, so the
		/// two are taken from the same field.
		/// </summary>
		public PipelineState InstancedConstantColor (out GeometryBindingContext bindingContext) {
			bindingContext = instancedVS.BindingContext;
			return PipelineState.VSPS( instancedVS.VertexShader, ps );
		}


		public void Dispose() {
			SeldaVik.Core.Utilities.SafeDispose(ref attributeVS);
			SeldaVik.Core.Utilities.SafeDispose(ref singleVS);
			SeldaVik.Core.Utilities.SafeDispose(ref instancedVS);
			SeldaVik.Core.Utilities.SafeDispose(ref ps);
		}
	}
}
