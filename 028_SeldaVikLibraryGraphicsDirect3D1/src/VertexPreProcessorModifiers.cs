/*
 * Provides two GPU geometry-modifier nodes that each return an Apply delegate from This.
 * TransformVerticesModifier wraps a VertexNormalsGenerator built from two shared shader
 * collections and runs it only while enabled. VertexDisplaceHostNode wraps a VertexDisplaceHost
 * built from a displace-vertex HLSL shader. Its displace and operator functions arrive through
 * data sinks, and its Apply runs the displacement first and the parent modifiers afterwards.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.IO;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;

namespace SeldaVik.Library.Graphics.Direct3D11
{	
	[ServiceImporter]
	public class TransformVerticesModifier : IDisposable
	{
		private VertexNormalsGenerator modifierInstance;
		private ShaderCollectionFactory collectionFactory;
		private BuildVertexConnectionShaders buildConnectionShaders;
		private GenerateVertexNormalsShaders generateNormalsShaders;
		
		public TransformVerticesModifier(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactory collectionFactory)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.collectionFactory = collectionFactory;
			// Both collections come from the factory so they can be shared, and Dispose returns
			// them with Release.
			this.buildConnectionShaders = collectionFactory.CreateShaderCollection(() => BuildVertexConnectionShaders.Create(graphicsDevice));
			this.generateNormalsShaders = collectionFactory.CreateShaderCollection(() => GenerateVertexNormalsShaders.Create(graphicsDevice));
			this.modifierInstance = new VertexNormalsGenerator(graphicsDevice, this.buildConnectionShaders, this.generateNormalsShaders);
		}

		[Metadata("flt.library.graphics.direct3d11.gpugeometry.transformvertices", "TransformVertices", "Direct3D11", Author="daldetro", Help="", SubCategory="Modifiers")]
		[Operator(isStateful: false)]
		public GeometryModifierDelegate This(
			[Default(true)] bool enabled, 
			Spread<GeometryModifierDelegate> parentModifiers)
		{
			// The enabled flag and parent modifiers live on the generator itself, which is why
			// Apply reads Enabled from it.
			modifierInstance.Enabled = enabled;
			modifierInstance.parentModifiers = parentModifiers;
			return Apply;
		}

		public void Apply(GeometryModifierContext modifierContext)
		{
			// When disabled, the generator is skipped entirely.
			if (!modifierInstance.Enabled) return;
			modifierInstance.Apply(modifierContext);
		}
		
		public void Dispose()
		{
			// Hands the two shader collections back to the factory that created them.
			collectionFactory.Release(buildConnectionShaders);
			collectionFactory.Release(generateNormalsShaders);
		}
	}
	
	[ServiceImporter]
	public class VertexDisplaceHostNode
	{
		Direct3D11GraphicsDevice graphicsDevice;
		
		IShaderPartsAssembler partsAssembler;
		
		VertexDisplaceHost vertexHost;
		
		bool enabled;
		Spread<GeometryModifierDelegate> parentModifiers;
		
		/// <summary>
		/// Write-only properties that forward straight to the host, so a value takes effect on the
		/// next Apply.
		/// </summary>
		[DataSink]
		public IDisplaceFunction DisplaceFunction {
			set => vertexHost.DisplaceFunction = value;
		}
		
		[DataSink]
		public IOperatorFunction OperatorFunction {
			set => vertexHost.OperatorFunction = value;
		}
	
		public VertexDisplaceHostNode(
			Direct3D11GraphicsDevice graphicsDevice,
			IShaderPartsAssembler partsAssembler,
			IUniqueIdProvider uniqueIdProvider,
			FileSystemProvider fsp
			)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			this.graphicsDevice = graphicsDevice;
			this.partsAssembler = partsAssembler;
			// The host is built from the displace-vertex shader file, compiled as generic HLSL
			// with the entry point "CS".
			this.vertexHost = new VertexDisplaceHost(this.graphicsDevice, partsAssembler, uniqueIdProvider, new ShaderDescriptor(@"/hosts/modifiers/vertex/DisplaceVertex.fx", ShaderByteCodeType.GenericHlsl, "CS"));
		}

		[Metadata("flt.library.graphics.direct3d11.gpugeometry.displacevertex", "VertexDisplace", "Direct3D11", Author="daldetro", Help="", SubCategory="Modifiers")]
		[Operator(isStateful: false)]
		public GeometryModifierDelegate This(
			[Default(true)] bool enabled, 
			Spread<GeometryModifierDelegate> parentModifiers)
		{
			this.enabled = enabled;
			this.parentModifiers = parentModifiers;
			return Apply;
		}
		
		void Apply(GeometryModifierContext modifierContext)
		{
			// When disabled, neither the displacement nor the parent modifiers run. When enabled,
			// this node's displacement happens before the parent modifiers are applied.
			if (!enabled) return;
			vertexHost.Apply(modifierContext);
			parentModifiers.ApplyAll(modifierContext);
		}
		
	}
}
