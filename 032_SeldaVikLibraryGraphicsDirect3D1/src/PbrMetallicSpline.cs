/*
 * A render-layer operator draws spline geometry with PBR metallic shading, once per instance up to
 * the length of its longest transform or material spread. SolidColor only stores its inputs and
 * the per-spline fetch settings, then returns a command. That command's Draw binds the fetch
 * constants, the control-point buffer and the radius texture for the hull and domain stages, then
 * loops over instances. For each instance it picks texture flags, selects a G-buffer or forward
 * pixel shader by render phase, writes that instance's material and tiling constants, sets its
 * world matrix and draws splineCount times vertexPerSpline patch points. The three constant
 * buffers and three shader collections are created in the constructor and released in Dispose.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

// NOTE:
// This lib is a temporary collection of spline/curve nodes 
// that will be replaced by stream geometry renderers

namespace SeldaVik.Library.Graphics.Direct3D11
{
	/// <summary>
	///  A component that represents a spline-based PBR geometry renderer that support texturing
	/// </summary>
	[ServiceImporter()]
	public class PbrMetallicSpline : IDisposable
	{
		/// <summary>
		/// Fetch constants for the hull and domain stages, uploaded once per Draw; the field order
		/// sets the constant buffer layout.
		/// </summary>
		private struct cbFetch
		{
			public float TesselationFactor;

			public int VertexPerSpline;

			public float ControlPointPerSpline;

			public float Radius;
		};

		/// <summary>
		/// Per-instance material constants for the pixel stage; of specularColor, only the X
		/// component is written, and it receives the metalness value.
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
		}

		/// <summary>
		/// A null device fails early; the buffers and shader collections made here live until
		/// Dispose.
		/// </summary>
		public PbrMetallicSpline(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			this.graphicsDevice = graphicsDevice;

			materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
			texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();
			shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>();
			splineFetch = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SplineVertexFetchShaders>();
			deferredShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GBufferWriteShaders>();
		}

		public void Dispose()
		{
			Utilities.SafeDispose(ref this.materialBuffer);
			Utilities.SafeDispose(ref this.texTilingBuffer);
			Utilities.SafeDispose(ref this.fetchBuffer);
			graphicsDevice.ShaderCollectionFactory.Release(shaders);
			graphicsDevice.ShaderCollectionFactory.Release(deferredShaders);
			graphicsDevice.ShaderCollectionFactory.Release(splineFetch);
		}

		private Direct3D11GraphicsDevice graphicsDevice;

		DynamicConstantBuffer materialBuffer;
		DynamicConstantBuffer fetchBuffer;
		DynamicConstantBuffer texTilingBuffer;
		PbrShadersSelector shaders;
		SplineVertexFetchShaders splineFetch;
		GBufferWriteShaders deferredShaders;

		StructuredBufferReadView positionBuffer;
		Texture1dReadView radiusTexture;

		/// <summary>
		/// One world matrix per instance, read by reference in Draw.
		/// </summary>
		Spread<Matrix> transforms;
		/// <summary>
		/// Number of splines in positionBuffer; Draw multiplies it by VertexPerSpline to get the
		/// point count per instance.
		/// </summary>
		int splineCount;

		/// <summary>
		/// A temporary buffer for fetch input parameters
		/// </summary>
		cbFetch fect;

		bool flatNormals;
		bool disableFaceCulling;
		bool flipNormals;

		Spread<Color4> emissiveColor;
		Spread<Color4> diffuseColor;
		Spread<float> metalness;
		Spread<float> roughness;
		Spread<float> reflectionInstensity;
		Spread<float> ambientInstensity;
		Spread<float> aoFactor;
		Spread<Vector2> textureTiling;

		Spread<Texture2dReadView> diffuseTexture;
		Spread<Texture2dReadView> roughnessTexture;
		Spread<Texture2dReadView> metallicTexture;
		Spread<Texture2dReadView> normalMapTexture;
		Spread<Texture2dReadView> emissiveTexture;

		[Metadata("flt.library.graphics.direct3d11.forward.pbrmetallicspline", "SplinePbrMetallic", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
		[Operator(false)]
		public RenderLayerItem SolidColor(
			int splineCount,
			int vertexPerSpline,
			int controlPointPerSpline,
			float tesselationFactor,
			float radius,
			StructuredBufferReadView positionBuffer,
			Texture1dReadView radiusTexture,
			Spread<Matrix> transforms,
			bool flatNormals,
			bool disableFaceCulling,
			bool flipNormals,

			// material
			Spread<Color4> emissiveColor,

			[DefaultAttribute(new float[] { 1f, 1f, 1f, 1f })]
			Spread<Color4> diffuseColor,

			Spread<float> metalness,
			Spread<float> roughness,
			Spread<float> reflectionIntensity,
			Spread<float> ambientIntensity,

			Spread<float> aoFactor,

			[DefaultAttribute(new float[] { 1f, 1f })]
			Spread<Vector2> textureTiling,

			//texture Maps
			Spread<Texture2dReadView> diffuseTexture,
			Spread<Texture2dReadView> roughnessTexture,
			Spread<Texture2dReadView> metallicTexture,
			Spread<Texture2dReadView> normalMapTexture,
			Spread<Texture2dReadView> emissiveTexture)
		{
			// The fetch settings go into the fect struct, which Draw uploads to fetchBuffer; the
			// remaining inputs are kept for Draw.
			this.splineCount = splineCount;

			fect.ControlPointPerSpline = controlPointPerSpline;
			fect.Radius = radius;
			fect.TesselationFactor = tesselationFactor;
			fect.VertexPerSpline = vertexPerSpline;
			this.positionBuffer = positionBuffer;
			this.radiusTexture = radiusTexture;
			this.transforms = transforms;

			this.flatNormals = flatNormals;
			this.disableFaceCulling = disableFaceCulling;
			this.flipNormals = flipNormals;

			this.emissiveColor = emissiveColor;
			this.diffuseColor = diffuseColor;
			this.metalness = metalness;
			this.roughness = roughness;
			this.reflectionInstensity = reflectionIntensity;
			this.ambientInstensity = ambientIntensity;

			this.aoFactor = aoFactor;

			this.textureTiling = textureTiling;

			this.diffuseTexture = diffuseTexture;
			this.roughnessTexture = roughnessTexture;
			this.metallicTexture = metallicTexture;
			this.normalMapTexture = normalMapTexture;
			this.emissiveTexture = emissiveTexture;

			return RenderLayerItem.Command("Spline Pbr Metallic", Draw);
		}

		void Draw(RenderLayerContext layerContext)
		{
			// Only transforms and six of the color and scalar material spreads set the instance
			// count; for example, three transforms and one color give three instances. aoFactor,
			// textureTiling and the texture spreads are indexed up to that count too but do not
			// raise it.
			int instanceCount = SpreadUtilities.SpreadMax(transforms, emissiveColor, diffuseColor, metalness, roughness, reflectionInstensity, ambientInstensity);

			var context = layerContext.GraphicsContext;

			// Constant buffer slot 0 holds the material for the pixel stage and slot 1 the texture
			// tiling for the vertex stage; both are rewritten per instance below.
			context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.Pixel);
			context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);

			// A linear clamp sampler for the material textures in the pixel stage.
			context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

			// resource texture binding
			context.ResourceBindings.AttachConstantBuffer(fetchBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);
			// The fetch constants are the same for every instance, so they are uploaded once
			// before the loop.
			context.WriteConstantBuffer(fetchBuffer, ref fect);

			// Control points at slot 0 and the radius texture at slot 1 are read in the domain
			// stage through a point sampler, so stored values are fetched without filtering.
			context.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Domain);
			context.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.Domain);
			context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.Domain);

			// With no position buffer nothing is drawn, although the bindings above were still
			// made.
			if (positionBuffer != null)
			{
				if(disableFaceCulling)
                {
					// The no-cull state is set directly on the underlying device context, and
					// RestoreState after the loop undoes it.
					var currentRS = this.graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.NoCull);
					((SharpDX.Direct3D11.DeviceContext)layerContext.GraphicsContext).Rasterizer.State = currentRS;
				}
				
				// Each iteration draws the full spline set once with instance i's transform,
				// material and textures.
				for (int i = 0; i < instanceCount; i++)
				{
					// the rendering parameters
					var SShader = new GeometryRendererOptions()
					{
						NormalMappingEnabled = normalMapTexture[i] != null,
						FlipNormals = flipNormals,
						SourceProvidesColor = false,
						TesselationEnabled = false,
						ShadingModel = ShadingModel.PbrMetallic,
						FlatNormalsEnabled = flatNormals
					};

					// A null texture turns its map off, and SShader.TexturingEnabled below is set
					// when at least one map is present.
					var mask = new TextureMapOptions()
					{
						DiffuseEnabled = diffuseTexture[i] != null,
						EmissiveEnabled = emissiveTexture[i] != null,
						NormalMapEnabled = normalMapTexture[i] != null,
						RoughnessEnabled = roughnessTexture[i] != null,
						SpecularMetalEnabled = metallicTexture[i] != null
					};

					SShader.TexturingEnabled = mask.DiffuseEnabled || mask.EmissiveEnabled || mask.NormalMapEnabled || mask.RoughnessEnabled || mask.SpecularMetalEnabled;

					// Textures occupy pixel slots 0 to 4 in the order diffuse, metallic,
					// roughness, normal map and emissive; null entries are bound as given.
					context.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.Pixel);
					context.ResourceBindings.AttachTextureReadView(metallicTexture[i], 1, ResourceBindingStageFlags.Pixel);
					context.ResourceBindings.AttachTextureReadView(roughnessTexture[i], 2, ResourceBindingStageFlags.Pixel);
					context.ResourceBindings.AttachTextureReadView(normalMapTexture[i], 3, ResourceBindingStageFlags.Pixel);
					context.ResourceBindings.AttachTextureReadView(emissiveTexture[i], 4, ResourceBindingStageFlags.Pixel);

					PipelineState pso;
					// The pipeline variant depends on whether a radius texture was supplied.
					bool useRadiusTexture = radiusTexture != null;

					// The G-buffer phase pairs the spline fetch stages with a G-buffer write pixel
					// shader; every other phase uses the forward PBR pixel shader.
					if (layerContext.RenderPhase == RenderPhaseType.GBuffer) {
						var shaderGBuffer = deferredShaders.GetPixelShader(SShader, mask);
						pso = splineFetch.GetPipeline_Grid_Fixed(false, useRadiusTexture, SShader, shaderGBuffer);
					}
					else {
						var shader = shaders.GetPixelShader(SShader, mask);
						pso = splineFetch.GetPipeline_Grid_Fixed(false, useRadiusTexture, SShader, shader);
                    }

					context.SetPipelineState(pso);

					// In the depth prepass and shadow map phases, the pixel shader that came with
					// the pipeline is disabled, so this call has to come after SetPipelineState.
					if (layerContext.RenderPhase == RenderPhaseType.DepthPrepass || layerContext.RenderPhase == RenderPhaseType.ShadowMap)
						context.DisablePixelShader();

					// A new struct is made per instance, so every field not set below, such as the
					// Y and Z of specularColor, is zero.
					cbMaterial mat = new cbMaterial();
					
					mat.ambientIntensity = ambientInstensity[i];
					mat.ambientOcclusionFactor = aoFactor[i];
					// ToVector3 drops the alpha of both the diffuse and the emissive color.
					mat.diffuseColor = diffuseColor[i].ToVector3();
					mat.emissiveColor = emissiveColor[i].ToVector3();
					mat.reflectionIntensity = reflectionInstensity[i];
					mat.roughness = roughness[i];
					mat.specularColor.X = metalness[i];

					// write values
					context.WriteConstantBuffer(materialBuffer, ref mat);

					// One Vector2 of tiling per instance goes to the vertex-stage buffer.
					context.WriteConstantBuffer(texTilingBuffer, textureTiling[i]);

					// Instance i's matrix is passed by reference from the spread's storage.
					layerContext.SetWorldMatrix(context, ref transforms.GetSliceRef(i));

			        context.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PatchListWith1ControlPoints);
					// Points per instance are splineCount times VertexPerSpline; for example, 10
					// splines of 64 vertices give 640 one-point patches.
					context.DrawPoints(splineCount * fect.VertexPerSpline, firstIndex: 0);
				}

				// RestoreState runs only on the path that changed the rasterizer state.
				if(disableFaceCulling)
					context.RestoreState();

				// remove this to keep slots for IBL / Shadows
				context.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Domain);
				// Unbinds the pixel-stage texture views starting at slot 0 after the loop, so the
				// material maps do not stay bound for later layers.
				context.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
			}
		}
	}
}
