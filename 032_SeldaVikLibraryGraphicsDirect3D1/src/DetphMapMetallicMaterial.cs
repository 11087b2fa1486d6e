/*
 * A PBR-metallic pixel material whose parameters are set by the DepthMap operator and uploaded to
 * the GPU on each Prepare call. The operator only stores values in fields and returns the same
 * instance. At draw time, GetPixelShader picks a shared shader variant from the render phase and
 * flipNormals. Prepare binds a constant buffer and sampler at slot 0 of the pixel stage and fills
 * the buffer from the stored fields. GetMaterialOptions tells the vertex source which inputs the
 * shader needs, and Dispose frees the buffer and hands the shader collection back.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.Graphics.RenderPipeline;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class DetphMapMetallicMaterial : IDirect3D11PixelMaterial
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Created in the constructor with cbMaterial's size and refilled in full by every Prepare
		/// call.
		/// </summary>
		private DynamicConstantBuffer materialBuffer;
		/// <summary>
		/// Comes from the device's shader collection factory with PreferShared, so Dispose must
		/// return it through Release rather than dispose it.
		/// </summary>
		private DepthMapShaders shaders;

		
		/// <summary>
		/// Not written to the constant buffer; it only selects the shader variant in
		/// GetPixelShader.
		/// </summary>
		bool flipNormals;
		Color4 emissiveColor;
		Color4 diffuseColor;
		float metalness;
		float roughness;
		float reflectionInstensity;
		float ambientInstensity;
		float aoFactor;


		public DetphMapMetallicMaterial(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
			this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
			// The lambda is the factory that builds the collection.
			shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
			{
				return new DepthMapShaders(this.graphicsDevice);
			}, SchaderCollectionStorage.PreferShared);
		}

		[OperatorAttribute(false)]
		[MetadataAttribute("flt.library.graphics.direct3d11.forward.depthmap.material", "DepthMap",
			"Direct3D11"
			, SubCategory = "PixelMaterials", Author = "node_author",
			Help = "")]
		public IDirect3D11PixelMaterial DepthMap(bool flipNormals,Color4 emissiveColor, [Default(new float[] { 1, 1, 1, 1 })] Color4 diffuseColor, float metalness,float roughness, float reflectionIntensity, float ambientIntensity, float aoFactor)
		{
			// The values are only stored here and reach the GPU on the next Prepare call.
			// Returning this means every consumer of the operator output shares one instance and
			// sees the latest values.
			this.flipNormals = flipNormals;
			this.emissiveColor = emissiveColor;
			this.diffuseColor = diffuseColor;
			this.metalness = metalness;
			this.roughness = roughness;
			this.reflectionInstensity = reflectionIntensity;
			this.ambientInstensity = ambientIntensity;
			this.aoFactor = aoFactor;
			return this;
		}

		public PixelShaderResource GetPixelShader(ref VertexSourceResult vertexSourceResult, RenderPhaseType renderPhase)
		{
			// The second argument is true only in the depth prepass phase, so that phase gets a
			// different variant of the same PbrMetallic shader.
			return shaders.GetPixelShader(ShadingModel.PbrMetallic, renderPhase == RenderPhaseType.DepthPrepass, flipNormals, false);
		}

		public void Prepare(RenderLayerContext layerContext)
		{
			var context = layerContext.GraphicsContext;
			context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
			context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

			cbMaterial cb;
			// Starting from a zeroed struct leaves specularColor.Y and .Z at 0, because only .X is
			// assigned below.
			cb = new cbMaterial();
			cb.ambientIntensity = this.ambientInstensity;
			cb.ambientOcclusionFactor = this.aoFactor;
			cb.diffuseColor = this.diffuseColor.ToVector3();
			cb.emissiveColor = this.emissiveColor.ToVector3();
			cb.reflectionIntensity = this.reflectionInstensity;
			cb.roughness = this.roughness;
			// Metalness is carried in the X component of specularColor, since cbMaterial has no
			// field of its own for it.
			cb.specularColor.X = this.metalness;
			
			// Uploads the whole struct to the buffer bound above at slot 0.
			context.WriteConstantBuffer(materialBuffer, ref cb);
		}

		public void Clean(RenderLayerContext layerContext)
		{
		}


		public PixelMaterialOptions GetMaterialOptions(RenderPhaseType renderPhase)
		{
			// Texture coordinates are disabled. Clipping and custom depth writes are declared for
			// every render phase, because renderPhase is not consulted.
			return new PixelMaterialOptions()
			{
				FlatNormalsEnabled = false,
				MaterialId = FeatureRequirement.Optional,
				NormalVector = FeatureRequirement.Optional,
				ObjectId = FeatureRequirement.Optional,
				PerformsClipping = true,
				ShadingModel = ShadingModel.PbrMetallic,
				TangentSpace = FeatureRequirement.Optional,
				TextureCoordinates = FeatureRequirement.Disabled,
				VertexColor = FeatureRequirement.Optional,
				WorldPosition = FeatureRequirement.Optional,
				WritesCustomDepth = true
			};
		}

		public void Dispose()
		{
			// Setting the field to null makes a second Dispose skip the buffer.
			if (materialBuffer != null)
			{
				materialBuffer.Dispose();
				materialBuffer = null;
			}
			
			this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
		}
		/// <summary>
		/// With HLSL constant buffer packing, each Vector3 followed by a float fills one 16-byte
		/// row, and ambientIntensity starts a fourth row. The field order sets the byte layout the
		/// pixel shader reads from slot 0.
		/// </summary>
		private struct cbMaterial
		{
			public Vector3 emissiveColor;
			public float roughness;
			public Vector3 diffuseColor;
			public float ambientOcclusionFactor;
			public Vector3 specularColor;
			public float reflectionIntensity;
			public float ambientIntensity;
		};
	}
}
