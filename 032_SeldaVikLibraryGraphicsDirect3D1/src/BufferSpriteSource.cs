/*
 * Feeds sprites to a layer renderer from structured buffers the caller supplies: positions, and
 * optionally colours, sizes, texture slices and an id lookup. This only stores the views and
 * settings. Attach must run before Draw in each pass. It can sort the sprites by view depth on the
 * GPU, binds the views and a constant buffer of element counts to the vertex stage, and picks
 * vertex, geometry and pixel shaders from the sink flags. Draw then emits one point per sprite and
 * unbinds vertex slots 0–4. The sorter is kept between frames and is rebuilt only when the
 * position count changes.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using System;
using System.Drawing.Design;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using System.Drawing;
namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class BufferSpriteSource:IDisposable,ISpriteSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShaderSelector shaderSelector;
        private SpriteShadersVS_BufferSource vs;
        /// <summary>
        /// Holds four ints, written in each Attach: the position, colour, size and texture-slice
        /// element counts. An optional buffer that is absent counts as 1.
        /// </summary>
        private DynamicConstantBuffer cbuffer;

        private ZKeyBuilder keyBuilder;
        private SortShaders sortShaders;
        /// <summary>
        /// Stays null until the first Attach with a sorting mode. It is then sized to the position
        /// count, and its sorted index buffer replaces the caller's id lookup at slot 4.
        /// </summary>
        private SortKeyValuePair sorter;

        /// <summary>
        /// Passed straight into vertex shader selection, so it chooses a shader permutation rather
        /// than changing anything on the CPU side.
        /// </summary>
        private bool useModulo;
        /// <summary>
        /// When set, Draw emits customSpriteCount points instead of the position buffer's element
        /// count.
        /// </summary>
        private bool useCustomSpriteCount;
        private int customSpriteCount;


        private SpriteSortMode sortMode;

        /// <summary>
        /// A null position view disables the source: Enabled is false and Attach binds nothing.
        /// </summary>
        private StructuredBufferReadView positionBuffer;
        private StructuredBufferReadView sizeBufferView;
        private StructuredBufferReadView colorBufferView;
        private StructuredBufferReadView textureSliceBufferView;
        private StructuredBufferReadView idLookupBufferView;

        /// <summary>
        /// Creates everything that does not depend on the inputs. The sorter is left until Attach
        /// because it needs the element count.
        /// </summary>
        public BufferSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice==null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>();
            shaderSelector = new SpriteShaderSelector(this.graphicsDevice);

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Int4>();

            keyBuilder = new ZKeyBuilder(this.graphicsDevice);
            sortShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>();
        }

        /// <summary>
        /// The shader collections came from the device factory, so they are handed back to it
        /// rather than disposed. The caller's buffer views are not disposed here.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref keyBuilder);
            graphicsDevice.ShaderCollectionFactory.Release(vs);
            graphicsDevice.ShaderCollectionFactory.Release(sortShaders);
            Core.Utilities.SafeDispose(ref shaderSelector);
            Core.Utilities.SafeDispose(ref cbuffer);
            Core.Utilities.SafeDispose(ref sorter);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.bufferspritesource", "BufferSource", "Direct3D11", SubCategory = "Sprites",Author="daldetro",
            Help ="")]
        [Operator(false)]
        public ISpriteSource This(StructuredBufferReadView positionBuffer, StructuredBufferReadView colorBuffer,
            StructuredBufferReadView sizeBuffer, StructuredBufferReadView textureIndexBuffer, StructuredBufferReadView idLookupBuffer,
            SpriteSortMode sortMode=SpriteSortMode.NoSorting, bool useCustomSpriteCount=false,int customSpriteCount=0,bool useModulo=false)
        {
            this.positionBuffer = positionBuffer;
            this.colorBufferView = colorBuffer;
            this.sizeBufferView = sizeBuffer;
            this.textureSliceBufferView= textureIndexBuffer;
            this.idLookupBufferView = idLookupBuffer;
            this.useCustomSpriteCount = useCustomSpriteCount;
            this.customSpriteCount = customSpriteCount;
            this.useModulo = useModulo;
            this.sortMode = sortMode;
            return this;
        }



        public bool Enabled
        {
            get
            {
                return positionBuffer != null;
            }
        }




        /// <summary>
        /// Builds the pipeline state for one pass. The options start with size and colour off and
        /// are switched on as the matching buffers are bound, so shader selection has to come after
        /// the binding steps.
        /// </summary>
        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool opaq = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);
            bool providesTexCoord = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool preferShading = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);

            if (positionBuffer!=null)
            {
                if (sortMode!= SpriteSortMode.NoSorting)
                {
                    // Rebuilds the sorter when the sprite count changes. For example, 1000 sprites
                    // last frame and 1200 now disposes the old sorter and creates one sized for
                    // 1200.
                    if (sorter!=null && sorter.SortedIndexBuffer.ElementCount!=positionBuffer.ElementCount)
                    {
                        sorter.Dispose();
                        sorter = null;
                    }
                    if (sorter==null)
                    {
                        sorter = new SortKeyValuePair(graphicsDevice, sortShaders, positionBuffer.ElementCount);
                    }
                    // Writes one depth key per sprite, computed from the camera view matrix, into
                    // the sorter's key buffer. Sort then orders the index buffer by those keys.
                    // Keys must be written before Sort runs on the same context, and the last
                    // argument selects back-to-front order.
                    keyBuilder.BuildTable(layerContext.GraphicsContext,positionBuffer, layerContext.Camera.ViewMatrix,
                        sorter.WriteKeyBuffer, positionBuffer.ElementCount,sortMode== SpriteSortMode.BackToFront);
                    sorter.Sort(layerContext.GraphicsContext, positionBuffer.ElementCount, sortMode == SpriteSortMode.BackToFront);
                }

                // Alpha clipping is on only when shading is enabled too. Texture coordinates are
                // generated when the sink clips or textures the sprites.
                SpriteRendererOptions opts = new SpriteRendererOptions()
                {
                    AlphaClip = alphaClip && preferShading,
                    GenerateTexCoord = alphaClip || providesTexCoord,
                    PreferShading = preferShading,
                    SourceProvidesSize = false,
                    RenderToGBuffers = layerContext.RenderPhase==RenderPhaseType.GBuffer,
                    EnabledScreenSpaceSizeMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled),
                    EnableScreenSpaceColorMap= sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled),
                    SourceProvidesTextureIndex = providesTexCoord,
                    EnableFog = sinkFlags.HasFlag(SpriteSinkFlags.EnableFog)
                };

                var context = layerContext.GraphicsContext;
                // No vertex buffer is bound. The vertex shader fetches each sprite's data from the
                // structured buffers by its vertex id. Slots are 0 position, 1 colour, 2 size, 3
                // texture slice, 4 id lookup.
                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
                context.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Vertex);
                // For example, 500 positions, no colour buffer, 10 sizes and no texture slices
                // gives (500, 1, 10, 1).
                context.WriteConstantBuffer(cbuffer,new Int4(positionBuffer.ElementCount,
                    colorBufferView==null?1:colorBufferView.ElementCount,
                    sizeBufferView == null ? 1 : sizeBufferView.ElementCount,
                    textureSliceBufferView == null ? 1 : textureSliceBufferView.ElementCount));
                if (colorBufferView!=null)
                {
                    opts.SourceProvidesColor = true;
                    context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Vertex);
                }
                if (textureSliceBufferView!=null)
                {
                    context.ResourceBindings.AttachBufferReadView(textureSliceBufferView, 3, ResourceBindingStageFlags.Vertex);
                }
                if (sizeBufferView!=null)
                {
                    opts.SourceProvidesSize = true;
                    context.ResourceBindings.AttachBufferReadView(sizeBufferView, 2, ResourceBindingStageFlags.Vertex);
                }
                bool sourceProvidesIdLookup = false;
                // Sorting takes priority: the sorted index buffer occupies slot 4 and the caller's
                // id lookup view is ignored.
                if (sortMode!= SpriteSortMode.NoSorting)
                {
                    sourceProvidesIdLookup = true;
                    context.ResourceBindings.AttachBufferReadView(sorter.SortedIndexBuffer, 4, ResourceBindingStageFlags.Vertex);
                }
                else
                {
                    if(idLookupBufferView!=null)
                    {
                        context.ResourceBindings.AttachBufferReadView(idLookupBufferView, 4, ResourceBindingStageFlags.Vertex);
                    }
                    sourceProvidesIdLookup = idLookupBufferView != null;
                }


                // None without the SpriteTexture flag. IdBuffer when a slice buffer is given.
                // Otherwise VertexId.
                SpriteShadersVS_BufferSource.SliceMode texCoordMode = SpriteShadersVS_BufferSource.SliceMode.None;
                if (providesTexCoord)
                {
                    if (textureSliceBufferView!=null)
                    {
                        texCoordMode = SpriteShadersVS_BufferSource.SliceMode.IdBuffer;
                    }
                    else
                    {
                        texCoordMode = SpriteShadersVS_BufferSource.SliceMode.VertexId;
                    }
                }

                // The permutation is keyed on the slice mode, the modulo setting and which
                // optional buffers were bound. The third argument is always false here.
                VertexShaderResource vertexShader = vs.GetVertexShader(texCoordMode, useModulo, false, opts.SourceProvidesColor, opts.SourceProvidesSize,sourceProvidesIdLookup);

                GeometryShaderResource geometryShader = shaderSelector.GetGeometryShader(ref opts);
                PixelShaderResource pixelShader = shaderSelector.GetPixelShader(ref opts);


                context.SetPipelineState( PipelineState.VS_GS_PS(vertexShader, geometryShader, pixelShader));
            }
        }

        /// <summary>
        /// Relies on the bindings and shaders that Attach set up. DetachResourceReadViews(0, 5)
        /// clears slots 0–4; the constant buffer stays attached.
        /// </summary>
        public void Draw(RenderLayerContext layerContext)
        {
            // For example, a custom count of 300 draws 300 points even if the position buffer
            // holds 1000.
            int spriteCount = useCustomSpriteCount ? customSpriteCount : positionBuffer.ElementCount;
            layerContext.GraphicsContext.DrawPoints(spriteCount,0);
            layerContext.GraphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Vertex);
        }
    }
}
