/*
 * GeometrySpriteSource draws every vertex of a Geometry as one point through a vertex, geometry
 * and pixel shader chain. Attach reads the sink flags and the geometry's POSITION, NORMAL,
 * TEXCOORD and COLOR attributes and chooses a vertex shader variant from a
 * SpriteShadersVS_GeometrySource collection. It then binds the geometry, any vertex texture and
 * its sampler, and sets the pipeline with geometry and pixel shaders from a SpriteShaderSelector.
 * Draw then issues the per-vertex draw. The public fields are read again on every Attach, so
 * changes apply from the next attach on.
 */
using System;
using System.Collections.Concurrent;

namespace SeldaVik.Graphics.Direct3D11
{
    public class GeometrySpriteSource : ISpriteSource, IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SpriteShadersVS_GeometrySource vertexShaders;
        SpriteShaderSelector shaderSelector;

        /// <summary>
        /// Used only when the sink enables shading and the geometry has a NORMAL attribute; both
        /// must also hold for normals to reach the shaders.
        /// </summary>
        public bool UseModelNormals;
        public Geometry Geometry;
        /// <summary>
        /// A cube texture is sampled without texture coordinates; a 2D texture is used only when
        /// the geometry has TEXCOORD and is ignored otherwise.
        /// </summary>
        public Texture2dReadView VertexTexture;

        /// <summary>
        /// Throws on a null device; the collection is requested with PreferIsolated storage and
        /// must be handed back through Release in Dispose.
        /// </summary>
        public GeometrySpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            this.graphicsDevice = graphicsDevice;

            shaderSelector = new SpriteShaderSelector(graphicsDevice);
            vertexShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_GeometrySource>(SeldaVik.Core.Graphics.SchaderCollectionStorage.PreferIsolated);
        }

        /// <summary>
        /// Tests only that Geometry is set, so Attach can still return early when POSITION is
        /// absent or the geometry cannot be attached.
        /// </summary>
        public bool Enabled => Geometry != null;

        public void Attach(LayerRenderer.RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool spriteTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool spriteTextureArray = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool enableShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

            if (Geometry != null)
            {
                var context = layerContext.GraphicsContext;

                var shaderOptions = new SpriteRendererOptions();
                // Alpha clip is kept only for a single sprite texture, so a texture-array sink
                // with AlphaClip set gets no clipping.
                shaderOptions.AlphaClip = spriteTexture && alphaClip;
                shaderOptions.GenerateTexCoord= (spriteTexture || spriteTextureArray);
                shaderOptions.PreferShading = enableShading;
                shaderOptions.SourceProvidesTextureIndex = false;
                shaderOptions.SourceProvidesSize = false;
                shaderOptions.EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);
                shaderOptions.EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
                shaderOptions.EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog);

                bool vertexColor = false;
                bool textureColor = false;
                bool textureCubeColor = false;

                // Returning here leaves topology, bindings and pipeline state exactly as the
                // previous source set them.
                if (!Geometry.HasAttribute("POSITION"))
                {
                    return;
                }

                bool vertexNormal = Geometry.HasAttribute("NORMAL");
                bool hasTexCoord = Geometry.HasAttribute("TEXCOORD");
                bool vertexColorBind = Geometry.HasAttribute("COLOR");

                if(enableShading)
                {
                    // Without shading, SourceProvidesNormals keeps its constructed value and still
                    // feeds the vertex shader choice below.
                    shaderOptions.SourceProvidesNormals = vertexNormal && UseModelNormals;
                }

                if (VertexTexture != null)
                {
                    // The cube check wins over TEXCOORD, so a cube texture on a geometry with
                    // coordinates still takes the cube path.
                    if(VertexTexture.ParentTexture.Description.OptionFlags.HasFlag(SharpDX.Direct3D11.ResourceOptionFlags.TextureCube))
                    {
                        shaderOptions.SourceProvidesColor = true;
                        textureCubeColor = true;
                    } else if(hasTexCoord)
                    {
                        shaderOptions.SourceProvidesColor = true;
                        textureColor = true;
                    }
                }

                // Vertex color stacks with texture color rather than replacing it; both bits are
                // set in the vertex shader index.
                if(vertexColorBind)
                {
                    shaderOptions.SourceProvidesColor = true;
                    vertexColor = true;
                }

                // Example: COLOR, a 2D texture with TEXCOORD, and model normals with shading give
                // index 8 + 4 + 1 = 13.
                var gsShader = vertexShaders.GetVertexShader(vertexColor, shaderOptions.SourceProvidesNormals, textureColor, textureCubeColor);

                // A failed attach returns before topology and pipeline are set, so the geometry
                // needs the binding context of the chosen shader.
                if (!context.TryAttachGeometry(Geometry, gsShader.BindingContext))
                {
                    return;
                }

              
                layerContext.GraphicsContext.SetPrimitiveTopology(SharpDX.Direct3D.PrimitiveTopology.PointList);

                if (textureColor)
                {
                    // The 2D texture goes to vertex slot 0 and the cube texture to slot 1, with
                    // the sampler at slot 0 in both cases.
                    context.ResourceBindings.AttachTextureReadView(VertexTexture, 0, ResourceBindingStageFlags.Vertex);
                    context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SeldaVik.Core.Graphics.SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Vertex);
                }

                if (textureCubeColor)
                {
                    context.ResourceBindings.AttachTextureReadView(VertexTexture, 1, ResourceBindingStageFlags.Vertex);
                    context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SeldaVik.Core.Graphics.SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Vertex);
                }

                GeometryShaderResource gs_geom = shaderSelector.GetGeometryShader(ref shaderOptions);
                PixelShaderResource ps = shaderSelector.GetPixelShader(ref shaderOptions);

                // Pipeline state is set last, after every option that the geometry and pixel
                // shader choice reads has been filled in.
                context.SetPipelineState(PipelineState.VS_GS_PS(gsShader.VertexShader, gs_geom, ps));
            }
        }

        public void Dispose()
        {
            shaderSelector.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(vertexShaders);
        }

        /// <summary>
        /// Relies on a successful Attach for bindings and pipeline, and reads the Geometry field
        /// again rather than a copy taken at attach time.
        /// </summary>
        public void Draw(LayerRenderer.RenderLayerContext layerContext)
        {
            Geometry.DrawPerVertex(layerContext.GraphicsContext);
        }
    }
}
