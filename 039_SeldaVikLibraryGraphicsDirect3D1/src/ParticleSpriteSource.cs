/*
 * Sets up the GPU pipeline to draw a particle reader's particles as point sprites, with vertex,
 * geometry and pixel shaders. Attach binds the position buffer and whichever size, color and
 * normal buffers the reader has. It can also depth-sort the particles on the GPU into an index
 * buffer that is bound as the selection buffer, and it picks what supplies each sprite's texture
 * index. It then selects shaders that match the resulting options. Draw issues the point draw and
 * unbinds the vertex-stage views, so Attach must run first. The This operator stores the reader
 * and settings that both calls read.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ParticleSpriteSource : IDisposable, ISpriteSource
    {
        /// <summary>
        /// Chooses what drives each sprite's texture index in Attach: the Age buffer with ageSpeed,
        /// the vertex id, the EmitterID buffer, or nothing.
        /// </summary>
        public enum IndexMapping
        {
            None, Age, ParticleId, EmitterId
        }

        Direct3D11GraphicsDevice graphicsDevice;
        SpriteShadersVS_BufferSource vs;
        SpriteShaderSelector shaderSelector;

        ZKeyBuilder keyBuilder;

        SortShaders sortShaders;
        /// <summary>
        /// Null until the first sorted Attach; it is rebuilt whenever the reader's Properties.Count
        /// differs from its element count.
        /// </summary>
        SortKeyValuePair sorter;

        /// <summary>
        /// Holds ageSpeed for the vertex shader and is rewritten on every Attach that uses Age
        /// mapping.
        /// </summary>
        DynamicConstantBuffer ageSpeedBuffer;

        IndexMapping indexMapping;

        float ageSpeed;

        // is set from outside

        SpriteSortMode sortMode;
        ParticleReader particleSystem;

        public ParticleSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>(0);

            this.shaderSelector = new SpriteShaderSelector(this.graphicsDevice);

            this.keyBuilder = new ZKeyBuilder(this.graphicsDevice);

            this.sortShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>(0);


            this.ageSpeedBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.particlespritesource", "ParticleSource", "Direct3D11",
         SubCategory = "Sprites", Author = "daldetro", Help = "")]
        [Operator(false)]
        public ISpriteSource This(ParticleReader particleSystem, SpriteSortMode sortMode = SpriteSortMode.NoSorting, IndexMapping indexMapping = IndexMapping.None, float ageSpeed = 0.1f)
        {
            this.particleSystem = particleSystem;
            this.sortMode = sortMode;
            this.indexMapping = indexMapping;
            this.ageSpeed = ageSpeed;
            return this;
        }

        /// <summary>
        /// True once This has received a non-null reader; without one, Attach does nothing and Draw
        /// fails.
        /// </summary>
        public bool Enabled
        {
            get { return particleSystem != null; }
        }

        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool generateTexCoord = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTextureArray);
            bool lookupTexture = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool preferShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

            if (particleSystem != null)
            {
                Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;
                if (sortMode != SpriteSortMode.NoSorting)
                {
                    // A sorter sized for a different particle count is disposed. For example,
                    // going from 1000 to 2000 particles builds a new sorter with 2000 entries.
                    if (this.sorter != null)
                    {
                        if (this.sorter.SortedIndexBuffer.ElementCount != particleSystem.Properties.Count)
                        {
                            sorter.Dispose();
                            sorter = null;
                        }
                    }
                    if (this.sorter == null)
                    {
                        this.sorter = new SortKeyValuePair(
                            this.graphicsDevice,
                            this.sortShaders,
                            particleSystem.Properties.Count);
                    }

                    // Builds a sort key for each particle from its position and the camera view
                    // matrix into the sorter's key buffer. The first callback copies the reader's
                    // emit count into the destination buffer at offset 0, the second dispatches
                    // the reader's count handler, and the back-to-front flag goes to both key
                    // building and the sort.
                    keyBuilder.PrepareIndirect(layerContext.GraphicsContext,
                        particleSystem.GetReadView(ParticleAttribute.Position),
                        layerContext.Camera.ViewMatrix,
                        sorter.WriteKeyBuffer,
                        sortMode == SpriteSortMode.BackToFront, (llctx, lldstBuffer) =>
                        {
                            particleSystem.CountHandler.CopyEmitCount(llctx, lldstBuffer, 0);
                        }, (llctx) =>
                        {
                            particleSystem.CountHandler.DispatchAll(llctx);
                        });

                    // Sorts over Properties.Count, the size the sorter was built with; the result
                    // lands in SortedIndexBuffer, which is bound further down as the selection
                    // buffer.
                    sorter.Sort(ctx, particleSystem.Properties.Count, sortMode == SpriteSortMode.BackToFront);
                }

                SpriteRendererOptions options = default(SpriteRendererOptions);
                {
                    // Alpha clipping is only enabled together with SpriteTexture, so AlphaClip
                    // without SpriteTexture leaves it off; texture coordinates are generated for
                    // either texture flag.
                    options.AlphaClip = alphaClip && lookupTexture;
                    options.GenerateTexCoord = generateTexCoord || lookupTexture;
                    options.PreferShading = preferShading;
                    options.SourceProvidesTextureIndex = false;
                    options.EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);
                    options.EnableScreenSpaceColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
                    options.EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog);
                }

                // No input layout is attached; the vertex shader reads particle data from the read
                // views bound below.
                ctx.AttachNullLayout(PrimitiveTopology.PointList);

                ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Position), 
                    (int)BindingTarget.ParticlePositionBuffer, ResourceBindingStageFlags.Vertex);

                bool hasSizes = particleSystem.HasAttribute(ParticleAttribute.Size);
				bool hasColors = particleSystem.HasAttribute(ParticleAttribute.Color);
                bool hasNormals = particleSystem.HasAttribute(ParticleAttribute.Normals);
                // Sorting forces selection on, because the sorted indices reach the shader through
                // the selection slot.
                bool enableSelection = particleSystem.IsSelectionEnabled || sortMode != SpriteSortMode.NoSorting;

                if (hasSizes)
                {
                    options.SourceProvidesSize = true;
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Size), 
                        (int)BindingTarget.ParticleSizeBuffer, ResourceBindingStageFlags.Vertex);
                }

                if (hasColors)
                {
                    options.SourceProvidesColor = true;
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Color), 
                        (int)BindingTarget.ParticleColorBuffer, ResourceBindingStageFlags.Vertex);
                }

                if (hasNormals)
                {
                    options.SourceProvidesNormals = true;
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Normals),
                        (int)BindingTarget.ParticleNormalBuffer, ResourceBindingStageFlags.Vertex);
                }

                if(enableSelection)
                {
                    // Without sorting, the reader's own selection view is bound; with sorting, the
                    // sorted index buffer takes that slot instead.
                    if (sortMode == SpriteSortMode.NoSorting)
                    {
                        ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetSelectionView(),
                            (int)BindingTarget.ParticleSelectionBuffer, ResourceBindingStageFlags.Vertex);
                    }
                    else
                    {
                        ctx.ResourceBindings.AttachBufferReadView(sorter.SortedIndexBuffer,
                            (int)BindingTarget.ParticleSelectionBuffer, ResourceBindingStageFlags.Vertex);
                    }
                }

                SpriteShadersVS_BufferSource.SliceMode sliceMode = SpriteShadersVS_BufferSource.SliceMode.None;
                // Age mapping applies only when the reader has an Age attribute. Otherwise none of
                // the branches match, so sliceMode stays None and no texture index is supplied.
                if (this.indexMapping == IndexMapping.Age && particleSystem.HasAttribute(ParticleAttribute.Age))
                {
                    sliceMode = SpriteShadersVS_BufferSource.SliceMode.AgeBuffer;

                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Age),
                        3, ResourceBindingStageFlags.Vertex);


                    options.SourceProvidesTextureIndex = true;

                    // The current ageSpeed is written on every Attach, so a value set through This
                    // takes effect on the next Attach.
                    ctx.WriteConstantBuffer(this.ageSpeedBuffer, ref this.ageSpeed);
                    ctx.ResourceBindings.AttachConstantBuffer(this.ageSpeedBuffer,
                        (int)BindingTarget.ParticleSliceRateBuffer, ResourceBindingStageFlags.Vertex);
                }
                else if (this.indexMapping == IndexMapping.ParticleId)
                {
                    // The index comes from the vertex id itself, so no extra buffer is bound.
                    sliceMode = SpriteShadersVS_BufferSource.SliceMode.VertexId;
                    options.SourceProvidesTextureIndex = true;
                }
                else if (this.indexMapping == IndexMapping.EmitterId)
                {
                    sliceMode = SpriteShadersVS_BufferSource.SliceMode.IdBuffer;
                    // The EmitterID view goes to slot 3, the same slot Age mapping uses; the
                    // branches exclude each other, so only one of them binds it.
                    ctx.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.EmitterID), 
                        3, ResourceBindingStageFlags.Vertex);
                    options.SourceProvidesTextureIndex = true;
                }

                // This local hides the shader collection field. The variant is chosen from the
                // slice mode and the same normal, color, size and selection flags that decided
                // which buffers were bound.
                VertexShaderResource vs = this.vs.GetVertexShader(sliceMode, false, options.SourceProvidesNormals, hasColors, hasSizes, enableSelection);
                GeometryShaderResource gs = shaderSelector.GetGeometryShader(ref options);
                PixelShaderResource ps = shaderSelector.GetPixelShader(ref options);

                ctx.SetPipelineState(PipelineState.VS_GS_PS(vs, gs, ps));
            }
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // Needs an earlier Attach with a non-null reader; after the draw, six vertex-stage
            // read view slots starting at VSAttachmentStart are unbound.
            particleSystem.DrawPoints(layerContext.GraphicsContext);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews((int)(DefaultBindings.VSAttachmentStart), 6, ResourceBindingStageFlags.Vertex);
        }

        public void Dispose()
        {
            this.shaderSelector.Dispose();

            this.keyBuilder.Dispose();

            // The sorter exists only if a sorted Attach has run, so it may still be null here.
            Utilities.SafeDispose(ref this.sorter);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.sortShaders);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.vs);
            Utilities.SafeDispose(ref this.ageSpeedBuffer);
        }
    }
}
