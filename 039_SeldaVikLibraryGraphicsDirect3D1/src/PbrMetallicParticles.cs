/*
 * Renders a particle system as PBR metallic shaded geometry. SolidColor stores the geometry, the
 * particle reader, the material values and up to five optional textures in fields, then returns
 * the private Draw method as the layer delegate, which reads that stored state each time it runs.
 * Draw binds the material and tiling constant buffers and a sampler, then binds the particle
 * position view and, if present, the color view to the vertex stage. It picks a pipeline from
 * options derived from which inputs are present, writes the material, draws the geometry through
 * the particle reader and unbinds the views it attached. Dispose releases the two constant
 * buffers.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;


namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter()]
	public class PbrMetallicParticles : IDisposable
	{
		private Direct3D11GraphicsDevice graphicsDevice;
		/// <summary>
		/// Holds a cbMaterial; it is bound to pixel slot 0 and rewritten on every draw that
		/// attaches geometry.
		/// </summary>
		private DynamicConstantBuffer materialBuffer;
		/// <summary>
		/// Holds only the Vector2 texture tiling, bound to vertex slot 1.
		/// </summary>
		private DynamicConstantBuffer texTilingBuffer;
		private PbrShadersSelector shaders;
		private InstancedGeometryVertexFetchShaders vertex;

		private Geometry geometry;
		private ParticleReader particleSystem;

		/// <summary>
		/// Material values captured by SolidColor and copied into cbMaterial inside Draw.
		/// </summary>
		private Color4 emissiveColor;
		private Color4 diffuseColor;
		private float metalness;
		private float roughness;
		private float reflectionInstensity;
		private float ambientInstensity;
		private float aoFactor;

		private Vector2 textureTiling;

		/// <summary>
		/// Each texture is optional; a null view turns off its matching flag in TextureMapOptions.
		/// </summary>
		private Texture2dReadView diffuseTexture;
		private Texture2dReadView roughnessTexture;
		private Texture2dReadView metallicTexture;
		private Texture2dReadView normalMapTexture;
		private Texture2dReadView emissiveTexture;

		/// <summary>
		/// Throws on a null device; the buffers and shader collections are created once here and
		/// reused by every draw.
		/// </summary>
		public PbrMetallicParticles(Direct3D11GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");

			this.graphicsDevice = graphicsDevice;
			this.materialBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbMaterial>();
			this.texTilingBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
			this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<PbrShadersSelector>();
			this.vertex = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<InstancedGeometryVertexFetchShaders>();
		}

		/// <summary>
		/// Every delegate returned from one instance reads the same fields, so calling this again
		/// changes what earlier delegates draw too.
		/// </summary>
		[Metadata("flt.library.graphics.direct3d11.forward.pbrmetallicparticles", "PbrMetallic", "Direct3D11", SubCategory = "RenderLayers.Particles", Author = "mkeller", Help = "")]
		[Operator(false)]
		public RenderLayerDelegate SolidColor(Geometry geometry, ParticleReader particleSystem, Color4 emissiveColor, [Default(new float[] { 1.0f, 1.0f, 1.0f, 1.0f })] Color4 diffuseColor, 
			float metalness, float roughness, float reflectionIntensity, float ambientIntensity, float aoFactor, [Default(new float[] { 1.0f, 1.0f })] Vector2 textureTiling,
			Texture2dReadView diffuseTexture, Texture2dReadView roughnessTexture, Texture2dReadView metallicTexture, Texture2dReadView normalMapTexture, Texture2dReadView emissiveTexture)
		{
			this.geometry = geometry;

			this.particleSystem = particleSystem;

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

			return this.Draw;
		}


		private void Draw(RenderLayerContext layerContext)
		{
			var backupDiffuse = this.graphicsDevice.DefaultTextures.WhiteTexture;

			Direct3D11GraphicsContext context = layerContext.GraphicsContext;

			context.ResourceBindings.AttachConstantBuffer(this.materialBuffer, 0, ResourceBindingStageFlags.Pixel);
			context.ResourceBindings.AttachConstantBuffer(this.texTilingBuffer, 1, ResourceBindingStageFlags.Vertex);
			context.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Pixel);

			// Without geometry or a particle reader only the constant buffers and sampler are
			// bound and nothing is drawn.
			if (this.geometry != null && this.particleSystem != null)
			{
				// 1. Prepare renderer for processing operation
				GeometryRendererOptions options = default(GeometryRendererOptions);
				options.NormalMappingEnabled = this.normalMapTexture != null;
				options.ShadingModel = ShadingModel.PbrMetallic;
				// True only when the particle reader carries a color attribute; in that case the
				// color view goes to vertex slot 1.
				options.SourceProvidesColor = this.particleSystem.HasAttribute(ParticleAttribute.Color);
				options.TesselationEnabled = false;

				context.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Position), 0, ResourceBindingStageFlags.Vertex);

				if (options.SourceProvidesColor)
				{
					context.ResourceBindings.AttachBufferReadView(this.particleSystem.GetReadView(ParticleAttribute.Color), 1, ResourceBindingStageFlags.Vertex);
				}
				
				TextureMapOptions textureMapOptions;
				textureMapOptions.DiffuseEnabled = this.diffuseTexture != null;
				textureMapOptions.EmissiveEnabled = this.emissiveTexture != null;
				textureMapOptions.NormalMapEnabled = this.normalMapTexture != null;
				textureMapOptions.RoughnessEnabled = this.roughnessTexture != null;
				textureMapOptions.SpecularMetalEnabled = this.metallicTexture != null;

				// True if any texture is set; for example, a normal map alone sets
				// NormalMappingEnabled and TexturingEnabled together.
				options.TexturingEnabled = textureMapOptions.DiffuseEnabled ||
					textureMapOptions.EmissiveEnabled || 
					textureMapOptions.NormalMapEnabled || 
					textureMapOptions.RoughnessEnabled ||
					textureMapOptions.SpecularMetalEnabled;

				// Slot order is diffuse 0, metallic 1, roughness 2, normal map 3, emissive 4, and
				// all five are attached even when a view is null.
				context.ResourceBindings.AttachTextureReadView(this.diffuseTexture, 0, ResourceBindingStageFlags.Pixel);
				context.ResourceBindings.AttachTextureReadView(this.metallicTexture, 1, ResourceBindingStageFlags.Pixel);
				context.ResourceBindings.AttachTextureReadView(this.roughnessTexture, 2, ResourceBindingStageFlags.Pixel);
				context.ResourceBindings.AttachTextureReadView(this.normalMapTexture, 3, ResourceBindingStageFlags.Pixel);
				context.ResourceBindings.AttachTextureReadView(this.emissiveTexture, 4, ResourceBindingStageFlags.Pixel);
				
				// The vertex binding and the pipeline both come from the same options, so the
				// vertex layout agrees with the chosen shaders.
				GeometryBindingContext vertexBinding = vertex.GetBindingContext(options);
				PipelineState pipelineState = shaders.GetPipeline(vertex, options, textureMapOptions);
				context.SetPipelineState(pipelineState);

				cbMaterial material = default(cbMaterial);
				
				// If the geometry cannot be attached, the material is not written and nothing is
				// drawn, but the unbinding below still runs.
				if(context.TryAttachGeometry(this.geometry, vertexBinding))
				{
					// 2. Fill world matrix and material properties
					material.ambientIntensity = this.ambientInstensity;
					material.ambientOcclusionFactor = this.aoFactor;
					material.diffuseColor = this.diffuseColor.ToVector3();
					material.emissiveColor = this.emissiveColor.ToVector3();
					material.reflectionIntensity = this.reflectionInstensity;
					material.roughness = this.roughness;
					// Metalness is carried in the X component of specularColor; Y and Z stay zero
					// from the default struct.
					material.specularColor.X = this.metalness;
					context.WriteConstantBuffer(this.materialBuffer, ref material);
					context.WriteConstantBuffer(this.texTilingBuffer, this.textureTiling);

					// The world matrix is identity, so the layer itself applies no transform to
					// the geometry.
					Matrix worldMatrix = Matrix.Identity;
					layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref worldMatrix);
					// 3. Draw user mesh
					this.particleSystem.DrawGeometry(layerContext.GraphicsContext, this.geometry);
				}
				// 4. Restore old state
				context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Vertex);
				// Slot 1 is detached even when no color view was attached.
				context.ResourceBindings.DetachResourceReadView(1, ResourceBindingStageFlags.Vertex);
				// Clears the five pixel texture slots 0 to 4; the constant buffers and sampler
				// stay attached.
				context.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Pixel);
			}
		}
		/// <summary>
		/// Each buffer is set to null after disposal, so a second call does nothing; the shader
		/// collections are not released here.
		/// </summary>
		public void Dispose()
		{
			if (this.materialBuffer != null) {
				this.materialBuffer.Dispose();
				this.materialBuffer = null;
			}
			if (this.texTilingBuffer != null) {
				this.texTilingBuffer.Dispose();
				this.texTilingBuffer = null;
			}
		}

		/// <summary>
		/// Each Vector3 is followed by a float, so the fields fill 16-byte rows: emissive with
		/// roughness, diffuse with occlusion, specular with reflection, and ambientIntensity starts
		/// a fourth row.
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
	}
}
