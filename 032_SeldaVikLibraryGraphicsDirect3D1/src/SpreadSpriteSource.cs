/*
 * Draws point sprites from CPU-side lists of positions, colours and sizes, copying them into
 * dynamic structured buffers on every Attach. This stores the lists and substitutes one-slice
 * defaults for a missing colour or size list. Attach recreates each buffer only when its length
 * changes, then uploads all three lists and their counts, binds them to vertex slots 0–2 and picks
 * shaders from the sink flags. Draw emits one point per position. Each buffer is owned together
 * with its read view and both are disposed as a pair.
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

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SpreadSpriteSource:IDisposable,ISpriteSource
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SpriteShadersVS_BufferSource vs;
        /// <summary>
        /// The geometry and pixel shaders come straight from these collections rather than through
        /// a selector. Attach picks the variant from the shading flag.
        /// </summary>
        private SpriteShadersGS gs;
        private SpriteShadersPS ps;

        /// <summary>
        /// Holds a bufferCount struct: the position, colour and size slice counts. The
        /// texture-slice count is always 0.
        /// </summary>
        private DynamicConstantBuffer bufferCountBuffer;

        /// <summary>
        /// A null or empty position list disables the source.
        /// </summary>
        private Core.Collections.Spread<SharpDX.Vector3> position;
        private Core.Collections.Spread<Color4> color;
        private Core.Collections.Spread<float> size;

        // The pins' one-slice defaults, taken for a null or empty colour or size list.
        private readonly Core.Collections.Spread<Color4> defaultColor = new Core.Collections.Spread<Color4>(new[] { new Color4(1f) });
        private readonly Core.Collections.Spread<float> defaultSize = new Core.Collections.Spread<float>(new[] { 1f });

        /// <summary>
        /// Each buffer is paired with a read view acquired from it. The view is disposed before its
        /// buffer.
        /// </summary>
        private DynamicStructuredBuffer positionBuffer;
        private DynamicStructuredBuffer sizeBuffer;
        private DynamicStructuredBuffer colorBuffer;

        private StructuredBufferReadView positionBufferView;
        private StructuredBufferReadView sizeBufferView;
        private StructuredBufferReadView colorBufferView;

        /// <summary>
        /// Only the shader collections and the count buffer are made here. The data buffers are
        /// created in Attach once the list lengths are known.
        /// </summary>
        public SpreadSpriteSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice==null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;
            vs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersVS_BufferSource>();
            gs = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersGS>();
            ps = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SpriteShadersPS>();

            bufferCountBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<bufferCount>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.spreadspritesource", "SpreadSource", "Direct3D11", SubCategory = "Sprites",Author="daldetro",
            Help = "")]
        [Operator(false)]
        public ISpriteSource This(Core.Collections.Spread<Vector3> position,
            [Default(1f)] Core.Collections.Spread<Color4> color,
            [Default(1f)] Core.Collections.Spread<float> size)
        {
            this.position = position;
            // For example, an empty colour list becomes defaultColor, a single slice of
            // Color4(1f).
            this.color = color != null && color.SliceCount > 0 ? color : defaultColor;
            this.size = size != null && size.SliceCount > 0 ? size : defaultSize;
            return this;
        }

        public bool Enabled
        {
            get
            {
                return position != null && position.SliceCount>0;
            }
        }

        public void Attach(RenderLayerContext layerContext, SpriteSinkFlags sinkFlags)
        {
            bool opaq = sinkFlags.HasFlag(SpriteSinkFlags.EnableShading);
            bool providesTexCoord = sinkFlags.HasFlag(SpriteSinkFlags.SpriteTexture);
            bool alphaClip = sinkFlags.HasFlag(SpriteSinkFlags.AlphaClip);
            bool pixelColorMap = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceColorEnabled);
            bool pixelScale = sinkFlags.HasFlag(SpriteSinkFlags.ScreenSpaceSizeEnabled);
            if (position!=null)
            {
                var context = layerContext.GraphicsContext;
                // Rebuilds only on a length change. For example, 100 positions last frame and 120
                // now disposes the view and buffer and creates a 120-element buffer. The same
                // length reuses the buffer and just rewrites its contents.
                if (positionBuffer!=null && positionBuffer.ElementCount!=position.SliceCount)
                {
                    positionBufferView.Dispose();
                    positionBuffer.Dispose();
                    positionBuffer = null;
                }
                if  (positionBuffer==null)
                {
                    positionBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<Vector3>(position.SliceCount);
                    positionBufferView = positionBuffer.AcquireReadView();
                }
                // Colour and size hold at least one slice here (This takes the defaults for null or
                // empty lists); they may be shorter than the position list and are sized independently.
                if (colorBuffer != null && colorBuffer.ElementCount != color.SliceCount)
                {
                    colorBufferView.Dispose();
                    colorBuffer.Dispose();
                    colorBuffer = null;
                }
                if (colorBuffer == null)
                {
                    colorBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<Color4>(color.SliceCount);
                    colorBufferView = colorBuffer.AcquireReadView();
                }
                if (sizeBuffer != null && sizeBuffer.ElementCount != size.SliceCount)
                {
                    sizeBufferView.Dispose();
                    sizeBuffer.Dispose();
                    sizeBuffer = null;
                }
                if (sizeBuffer == null)
                {
                    sizeBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<float>(size.SliceCount);
                    sizeBufferView = sizeBuffer.AcquireReadView();
                }

                // All three lists are uploaded on every Attach, whether or not they changed.
                context.WriteStructuredBuffer(positionBuffer, position.Buffer, position.SliceCount);
                context.WriteStructuredBuffer(colorBuffer, color.Buffer, color.SliceCount);
                context.WriteStructuredBuffer(sizeBuffer, size.Buffer, size.SliceCount);
                
                // The counts tell the vertex shader how long each list is. For example, 100
                // positions with default colour and size gives 100, 1 and 1. The constant buffer
                // layout follows the struct's declaration order, not the order of this
                // initializer.
                bufferCount buf = new bufferCount()
                {
                    colorCount = (uint)color.SliceCount,
                    positionCount = (uint)position.SliceCount,
                    sizeCount = (uint)size.SliceCount,
                    textureSliceIndexCount = 0
                };
                context.WriteConstantBuffer(bufferCountBuffer, ref buf);

                context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
                context.ResourceBindings.AttachBufferReadView(positionBufferView, 0, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachBufferReadView(colorBufferView, 1, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachBufferReadView(sizeBufferView, 2, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachConstantBuffer(bufferCountBuffer, 0, ResourceBindingStageFlags.Vertex);
                // Both flags are true here, because all three buffers and views were just ensured.
                // The shaders therefore always read colour and size per sprite.
                bool sourceProvidesRadius = sizeBufferView!=null;
                bool sourceProvidesColors = colorBufferView != null;
                // No texture slices and no id lookup; the second argument turns on the modulo
                // permutation.
                VertexShaderResource vertexShader = vs.GetVertexShader(SpriteShadersVS_BufferSource.SliceMode.None,true,false,sourceProvidesColors,sourceProvidesRadius,false);
                GeometryShaderResource geometryShader;
                PixelShaderResource pixelShader;
                // The EnableShading flag picks the shaded variants. Alpha clipping is passed only
                // on the shaded path; the unshaded pixel shader always gets false.
                if (opaq)
                {
                    geometryShader = gs.GetGeometryShader(sourceProvidesColors, 
                                        sourceProvidesRadius, pixelColorMap, pixelScale, true, false);
                    pixelShader = ps.GetPixelShader(sourceProvidesColors, 
                                        true, false, alphaClip);
                }
                else
                {
                    geometryShader = gs.GetGeometryShader(sourceProvidesColors,
                                        sourceProvidesRadius, pixelColorMap, pixelScale, false, false);
                    pixelShader = ps.GetPixelShader(sourceProvidesColors, false, false, false);
                }
                context.SetPipelineState( PipelineState.VS_GS_PS(vertexShader,
                    geometryShader, pixelShader));
            }
        }

        /// <summary>
        /// The point count is the position view's length, which Attach has just matched to the
        /// position list.
        /// </summary>
        public void Draw(RenderLayerContext layerContext)
        {
            layerContext.GraphicsContext.DrawPoints(positionBufferView.ElementCount,0);
        }

        /// <summary>
        /// Releases the shader collections back to the factory and disposes the count buffer. Each
        /// data buffer is disposed with its view only if it was ever created.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(vs);
            graphicsDevice.ShaderCollectionFactory.Release(gs);
            graphicsDevice.ShaderCollectionFactory.Release(ps);
            bufferCountBuffer.Dispose();
            if (positionBuffer != null)
            {
                positionBufferView.Dispose();
                positionBuffer.Dispose();
                positionBuffer = null;
            }
            if (colorBuffer != null)
            {
                colorBufferView.Dispose();
                colorBuffer.Dispose();
                colorBuffer = null;
            }
            if (sizeBuffer != null)
            {
                sizeBufferView.Dispose();
                sizeBuffer.Dispose();
                sizeBuffer = null;
            }
        }

        /// <summary>
        /// Four uints, 16 bytes in total. The field order defines the layout the vertex shader
        /// reads.
        /// </summary>
        struct bufferCount
        {
            public uint positionCount;
            public uint colorCount;
            public uint sizeCount;
            public uint textureSliceIndexCount;
        }
    }
}
