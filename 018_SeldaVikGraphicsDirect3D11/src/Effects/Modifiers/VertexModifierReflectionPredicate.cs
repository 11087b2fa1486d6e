/*
 * Filters shader reflection data for vertex modifier effects. A constant buffer or resource passes
 * only when its name is not on a fixed reserved list, so reflection-driven input creation skips
 * those names and creates no input for them.
 */
using System;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;

namespace SeldaVik.Graphics.Direct3D11.Effects.Modifiers
{
	public class VertexModifierReflectionPredicate : IShaderReflectionPredicate
	{
		private static readonly String[] ReservedBuffers = new String[] { "cbModifierCommonSettings" };
		private static readonly String[] ReservedSB = new String[] { "GeometryCountBuffer", "RWVertexAccumulatorBuffer", "RWFaceAccumulatorBuffer", "RWAccumulatorBuffer",
			"VertexPositionBuffer", "RWVertexPositionBuffer", "VertexNormalBuffer", "RWVertexNormalBuffer",
			"IndexBuffer", "RWIndexBuffer", "VertexWeightBuffer", "RWVertexWeightBuffer",
			"VertexTexCoordBuffer", "RWVertexTexCoordBuffer", "VertexCenterBuffer", "RWVertexCenterBuffer",
			"VertexObjectIDBuffer", "RWVertexObjectIDBuffer", "VertexColorBuffer", "RWVertexColorBuffer",
			"FaceGenerationBuffer", "RWFaceGenerationBuffer", "FaceWeightBuffer", "RWFaceWeightBuffer" };

		public bool TestConstantBuffer(ShaderConstantBuffer constantBuffer)
		{
			// The comparison is exact and case-sensitive, so a buffer named
			// cbmodifiercommonsettings would still pass.
			return !ReservedBuffers.Contains(constantBuffer.Name);
		}

		public bool TestResource(ShaderResource resource)
		{
			return !ReservedSB.Contains(resource.Name);
		}
	}
}
