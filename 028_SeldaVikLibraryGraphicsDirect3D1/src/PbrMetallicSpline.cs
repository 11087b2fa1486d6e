/*
 * Renders splines as tubes lit with a metallic PBR material, reading points from a structured
 * buffer and, optionally, radii from a 1D texture. SolidColor only records its arguments and fills
 * the fetch constants, then returns Draw as the layer delegate. Draw binds the shared constants,
 * samplers and geometry inputs once. It then loops over slices, picking a pixel shader by render
 * phase and by which texture maps exist, uploading that slice's material and tiling, setting its
 * world matrix and drawing every spline point as a single-control-point patch.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class PbrMetallicSpline : IDisposable
	{
		Direct3D11GraphicsDevice graphicsDevice;
		ShaderCollectionFactory shaderCollectionFactory;

		/// <summary>
		/// Internal buffer
		/// </summary>
		DynamicConstantBuffer materialBuffer;
		
		/// <summary>
		/// Holds the cbFetch values. It is bound at slot 0 for the vertex and hull stages and
		/// rewritten each Draw from fect.
		/// </summary>
		DynamicConstantBuffer fetchBuffer;
		/// <summary>
		/// Holds the texture tiling of the current slice, read by the pixel stage at slot 1.
		/// </summary>
		DynamicConstantBuffer texTilingBuffer;
		
		PbrShadersSelector shaders;
		SplineVertexFetchShaders splineFetch;
		GBufferWriteShaders deferredShaders;
		
		/// <summary>
		/// Collects the tessellation, vertex count, control point count and radius arguments from
		/// SolidColor until Draw uploads them.
		/// </summary>
		cbFetch fect = default(cbFetch);
		
		StructuredBufferReadView positionBuffer;
		Texture1dReadView radiusTexture;
		Spread<Matrix> transforms;
		/// <summary>
		/// Multiplied by VertexPerSpline to give the number of points drawn per slice.
		/// </summary>
		int splineCount;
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

		public PbrMetallicSpline(
			Direct3D11GraphicsDevice graphicsDevice,
			ShaderCollectionFactory shaderCollectionFactory)
		{
			if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
			if (shaderCollectionFactory == null) throw new ArgumentNullException("shaderCollectionFactory");
			this.graphicsDevice = graphicsDevice;
			this.shaderCollectionFactory = shaderCollectionFactory;

            materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
            texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			fetchBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFetch>();

			// Shader collections come from the factory so it can manage them, and Dispose hands
			// them back through Release.
			shaders = shaderCollectionFactory.CreateShaderCollection(() => new PbrShadersSelector(this.graphicsDevice));
			this.splineFetch = shaderCollectionFactory.CreateShaderCollection(() => new SplineVertexFetchShaders(this.graphicsDevice));
			this.deferredShaders = shaderCollectionFactory.CreateShaderCollection(() => new GBufferWriteShaders(this.graphicsDevice));
			
		}

		[Metadata("flt.library.graphics.direct3d11.forward.pbrmetallicspline", "SplinePbrMetallic", "Direct3D11", Author="daldetro", Help="", SubCategory="RenderLayers")]
		[Operator(isStateful: false)]
		public RenderLayerDelegate SolidColor(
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
			
			Spread<Color4> emissiveColor,

			[Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })]
			Spread<Color4> diffuseColor,
			Spread<float> metalness,
			Spread<float> roughness,
			Spread<float> reflectionIntensity,
			Spread<float> ambientIntensity,
			Spread<float> aoFactor,

			[Default(new float[] { 1.0f, 1.0f })]
			Spread<Vector2> textureTiling,
			Spread<Texture2dReadView> diffuseTexture,
			Spread<Texture2dReadView> roughnessTexture,
			Spread<Texture2dReadView> metallicTexture,
			Spread<Texture2dReadView> normalMapTexture,
			Spread<Texture2dReadView> emissiveTexture
		)
		{
			// No GPU work happens here. Everything is stored and consumed when the returned Draw
			// delegate runs.
			this.splineCount = splineCount;
			
			this.fect.ControlPointPerSpline = controlPointPerSpline;
			this.fect.Radius = radius;
			this.fect.TesselationFactor = tesselationFactor;
			this.fect.VertexPerSpline = vertexPerSpline;
			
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

			return Draw;
		}

		void Draw(RenderLayerContext layerContext)
        {
            // The slice count is the largest length among these seven spreads; for example, 3
            // transforms and 1 diffuse color give 3 slices. Texture, tiling and aoFactor spreads
            // do not raise the count.
            int sliceCount = SpreadUtilities.SpreadMax(
				transforms,
				emissiveColor,
				diffuseColor,
				metalness,
				roughness,
				reflectionInstensity,
				ambientInstensity);
			
			
			Texture2dReadView whiteTexture = graphicsDevice.DefaultTextures.WhiteTexture;
			Direct3D11GraphicsContext context = layerContext.GraphicsContext;
			
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0, ResourceBindingStageFlags.BothStages);
			context.ResourceBindings.AttachConstantBuffer(texTilingBuffer, 1, ResourceBindingStageFlags.PixelShader);
			context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.BothStages);
			
			context.ResourceBindings.AttachConstantBuffer(fetchBuffer, 0, ResourceBindingStageFlags.VertexShader | ResourceBindingStageFlags.HullTessellation);
			context.WriteConstantBuffer<cbFetch>(fetchBuffer, ref fect);
			context.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.VertexShader);
			context.ResourceBindings.AttachTextureReadView(radiusTexture, 1, ResourceBindingStageFlags.VertexShader);
			// Uses the same sampler slot 0 as the anisotropic sampler bound above, so for the
			// vertex stage the point-clamp state is the one attached last.
			context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointClamp), 0, ResourceBindingStageFlags.VertexShader);
			
				
				// Without a position buffer nothing is drawn, although the constants and bindings
				// above have already been set.
				if (positionBuffer != null)
				{
					// Culling is switched off once before the loop and restored after the last slice,
					// so every slice draws with culling disabled.
					if (disableFaceCulling)
					{
						RasterizerState rslCW = graphicsDevice.RenderStates.Rasterizer.GetState(RasterizerStatePreset.CullNothingFrontCW);
						// The rasterizer state is set directly on the SharpDX device context
						// obtained by casting the graphics context.
						DeviceContext dc = (DeviceContext)layerContext.GraphicsContext;
						dc.Rasterizer.State = rslCW;
					}

					for (int i = 0; i < sliceCount; i++)
					{
						// Normal mapping for a slice depends only on whether that slice has a
						// normal map texture.
						GeometryRendererOptions opts = new GeometryRendererOptions
						{
							NormalMappingEnabled = normalMapTexture[i] != null,
							FlipNormals = flipNormals,
							TesselationEnabled = false,
							ShadingModel = ShadingModel.Blinn,
							FlatNormalsEnabled = flatNormals
						};

						TextureMapOptions texOpts = new TextureMapOptions
						{
							DiffuseEnabled = diffuseTexture[i] != null,
							EmissiveEnabled = emissiveTexture[i] != null,
							NormalMapEnabled = normalMapTexture[i] != null,
							RoughnessEnabled = roughnessTexture[i] != null,
							SpecularMetalEnabled = metallicTexture[i] != null
						};

						// Texturing is on if any one of the five maps is present; for example, a
						// slice with only a roughness texture still enables texturing.
						opts.TexturingEnabled = texOpts.DiffuseEnabled || texOpts.EmissiveEnabled
							|| texOpts.NormalMapEnabled || texOpts.RoughnessEnabled || texOpts.SpecularMetalEnabled;

						// Slots 0 to 4 receive diffuse, metallic, roughness, normal map and
						// emissive views in that order, for both stages.
						context.ResourceBindings.AttachTextureReadView(diffuseTexture[i], 0, ResourceBindingStageFlags.BothStages);
						context.ResourceBindings.AttachTextureReadView(metallicTexture[i], 1, ResourceBindingStageFlags.BothStages);
						context.ResourceBindings.AttachTextureReadView(roughnessTexture[i], 2, ResourceBindingStageFlags.BothStages);
						context.ResourceBindings.AttachTextureReadView(normalMapTexture[i], 3, ResourceBindingStageFlags.BothStages);
						context.ResourceBindings.AttachTextureReadView(emissiveTexture[i], 4, ResourceBindingStageFlags.BothStages);

						PipelineState state;
						// The presence of a radius texture selects which spline fetch pipeline
						// variant is used.
						bool hasRadius = radiusTexture != null;
						// The deferred phase writes to the G-buffer with its own pixel shader, and
						// every other phase uses the PBR selector. In both cases the spline fetch
						// pipeline supplies the vertex and tessellation stages.
						if (layerContext.RenderPhase == RenderPhaseType.Deferred)
						{
							PixelShader ps = deferredShaders.GetPixelShader(opts, texOpts);
							state = this.splineFetch.GetPipeline(hasRadius, opts, ps);
						}
						else
						{
							PixelShader ps = shaders.GetPixelShader(opts, texOpts);
							state = this.splineFetch.GetPipeline(hasRadius, opts, ps);
						}
						
						context.SetPipelineState(state);

						// This runs after SetPipelineState, so the pixel shader that pipeline
						// installed is the one switched off for the mouse-handling phases.
						if (layerContext.RenderPhase == RenderPhaseType.MouseHandlerGeom
							|| layerContext.RenderPhase == RenderPhaseType.MouseHandlerTex)
						{
							context.DisablePixelShader();
						}

						// Metalness goes into the x component of specularColor, and y and z stay
						// zero.
						cbMaterial c = new cbMaterial()
						{
							emissiveColor = emissiveColor[i].ToVector3(),
							roughness = roughness[i],
							
							diffuseColor = diffuseColor[i].ToVector3(),
							ambientOcclusionFactor = aoFactor[i],
							
							specularColor = new Vector3(metalness[i], 0.0f, 0.0f),
							reflectionIntensity = reflectionInstensity[i],
							
							ambientIntensity = ambientInstensity[i],
						};
						
						context.WriteConstantBuffer<cbMaterial>(materialBuffer, ref c);
						context.WriteConstantBuffer<Vector2>(texTilingBuffer, textureTiling[i]);
						
						// Each slice draws with its own transform, passed by reference from the
						// spread.
						layerContext.SetWorldMatrix(ref transforms.GetSliceRef(i));
						context.SetPrimitiveTopology(PrimitiveTopology.PatchListWith1ControlPoints);
						// One point is drawn per spline vertex; for example, 4 splines with 32
						// vertices each give 128 single-point patches.
						context.DrawPoints(splineCount * fect.VertexPerSpline, 0);

						if (disableFaceCulling && i == sliceCount - 1) // Restore from CW to CCW
						{
							context.RestoreState();
						}
						
						context.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.VertexShader);
						context.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.BothStages);
					}
				}
		}
		
		/// <summary>
		/// Four 4-byte fields fill exactly one 16-byte constant register. ControlPointPerSpline is
		/// a float here although SolidColor receives it as an int, so the value is converted on
		/// assignment.
		/// </summary>
		struct cbFetch
		{
			public float TesselationFactor;
			public int VertexPerSpline;
			public float ControlPointPerSpline;
			public float Radius;
		}
		
		/// <summary>
		/// Each Vector3 followed by a float fills one 16-byte register, following HLSL constant
		/// packing, and ambientIntensity starts a fourth register.
		/// </summary>
		struct cbMaterial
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
        /// Frees the material constant buffer, and the null check makes a second call skip it. Two
        /// shader collections are handed back to the factory.
        /// </summary>
        public void Dispose()
        {
            if (materialBuffer != null)
            {
                materialBuffer.Dispose();
                materialBuffer = null;
            }

            shaderCollectionFactory.Release(shaders);
            shaderCollectionFactory.Release(this.deferredShaders);
        }
    }
}
