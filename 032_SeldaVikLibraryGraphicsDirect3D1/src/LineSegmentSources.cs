using System;
using System.Runtime.InteropServices;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct3D11;
using D3D = SharpDX.Direct3D;



namespace SeldaVik.Library.Graphics.Direct3D11
{
    #region Segment Source

    [ServiceImporter]
    public class FromToBufferSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentShaders shaders;

        StructuredBufferReadView fromBufferView;
        StructuredBufferReadView toBufferView;
        StructuredBufferReadView colorBufferView;


        /// <summary>
        /// Color is on only when a color buffer is connected; the data is sent as points that the
        /// later stages expand into segments.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = this.colorBufferView != null,
                    AllowExtrusion = true,
                    OutputTopology = LineSegmentSourceOutputTopology.PointFromTo

                };
            }
        }


        public FromToBufferSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(SchaderCollectionStorage.NoCaching);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.buffersegmentsource", "BufferSource", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentSource This(StructuredBufferReadView fromBufferView, StructuredBufferReadView toBufferView, StructuredBufferReadView colorBuffer)
        {
            this.fromBufferView = fromBufferView;
            this.colorBufferView = colorBuffer;
            this.toBufferView = toBufferView;
            return this;
        }


        public bool Enabled
        {
            get { return this.fromBufferView != null && this.toBufferView != null; }
        }
        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            // With either endpoint buffer missing nothing is bound; Enabled reports the same
            // condition.
            if (this.fromBufferView != null && this.toBufferView != null)
            {
                var context = layerContext.GraphicsContext;

                // No vertex buffer is bound: the vertex shader fetches from the buffers by vertex
                // index.
                context.AttachNullLayout(D3D.PrimitiveTopology.PointList);
                context.ResourceBindings.AttachBufferReadView(this.fromBufferView, 0, ResourceBindingStageFlags.Vertex);
                context.ResourceBindings.AttachBufferReadView(this.toBufferView, 1, ResourceBindingStageFlags.Vertex);
                if (this.colorBufferView != null)
                {
                    context.ResourceBindings.AttachBufferReadView(this.colorBufferView, 2, ResourceBindingStageFlags.Vertex);
                }

                // Four pipeline variants: with or without color, each with or without gradient
                // coordinates.
                if (options.GenerateTexCoord)
                {
                    if (this.colorBufferView != null)
                        context.SetPipelineState(this.shaders.PositionColorGradient(SegmentShaders.FetchMode.ByVertexIndex, false, options.ExtrudeGeometryShader, options.PixelShader));
                    else
                        context.SetPipelineState(this.shaders.PositionGradient(SegmentShaders.FetchMode.ByVertexIndex, false, options.ExtrudeGeometryShader, options.PixelShader));
                }
                else
                {
                    if (this.colorBufferView != null)
                        context.SetPipelineState(this.shaders.PositionColor(SegmentShaders.FetchMode.ByVertexIndex, false, options.ExtrudeGeometryShader, options.PixelShader));
                    else
                        context.SetPipelineState(this.shaders.PositionOnly(SegmentShaders.FetchMode.ByVertexIndex, false, options.ExtrudeGeometryShader, options.PixelShader));

                }
            }
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // Draws as many points as the longer buffer; with 10 from and 8 to entries, 10 points
            // are drawn.
            var cnt = SpreadUtilities.SpreadMax(this.fromBufferView.ElementCount, this.toBufferView.ElementCount);
            layerContext.GraphicsContext.DrawPoints(cnt, 0);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }

    [ServiceImporter]
    public class IndexedBufferSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentShaders shaders;

        StructuredBufferReadView positionView;
        StructuredBufferReadView fromIndexView;
        StructuredBufferReadView toIndexView;

        StructuredBufferReadView colorBufferView;

        public LineSegmentSourceOptions Options
        {
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = this.colorBufferView != null,
                    AllowExtrusion = true,
                    OutputTopology = LineSegmentSourceOutputTopology.PointFromTo
                };
            }
        }

        public IndexedBufferSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentShaders>(SchaderCollectionStorage.NoCaching);
        }
        [Metadata("flt.library.graphics.direct3d11.layers.indexbuffersegmentsource", "IndexedSource", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentSource This(StructuredBufferReadView positionView, StructuredBufferReadView fromIndexView, StructuredBufferReadView toIndexView, StructuredBufferReadView colorBuffer)
        {
            this.positionView = positionView;
            this.fromIndexView = fromIndexView;
            this.colorBufferView = colorBuffer;
            this.toIndexView = toIndexView;
            return this;
        }


        public bool Enabled
        {
            get { return this.toIndexView != null && this.positionView != null && this.fromIndexView != null; }
        }

        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            // Unlike the from/to source there is no null check here, so this relies on Enabled
            // being checked first.
            var context = layerContext.GraphicsContext;

            context.AttachNullLayout(D3D.PrimitiveTopology.PointList);
            context.ResourceBindings.AttachBufferReadView(this.positionView, 0, ResourceBindingStageFlags.Vertex);
            // Index buffers use slots 5 and 6, apart from position in slot 0 and color in slot 2.
            context.ResourceBindings.AttachBufferReadView(this.fromIndexView, 5, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachBufferReadView(this.toIndexView, 6, ResourceBindingStageFlags.Vertex);
            if (this.colorBufferView != null)
            {
                context.ResourceBindings.AttachBufferReadView(this.colorBufferView, 2, ResourceBindingStageFlags.Vertex);
            }

            if (options.GenerateTexCoord)
            {
                if (this.colorBufferView != null)
                    context.SetPipelineState(this.shaders.PositionColorGradient(SegmentShaders.FetchMode.IndexBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
                else
                    context.SetPipelineState(this.shaders.PositionGradient(SegmentShaders.FetchMode.IndexBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
            }
            else
            {
                if (this.colorBufferView != null)
                    context.SetPipelineState(this.shaders.PositionColor(SegmentShaders.FetchMode.IndexBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));
                else
                    context.SetPipelineState(this.shaders.PositionOnly(SegmentShaders.FetchMode.IndexBuffer, false, options.ExtrudeGeometryShader, options.PixelShader));

            }
        }
        public void Draw(RenderLayerContext layerContext)
        {
            // Point count follows the index buffers, not the position buffer.
            var cnt = SpreadUtilities.SpreadMax(this.fromIndexView.ElementCount, this.toIndexView.ElementCount);
            layerContext.GraphicsContext.DrawPoints(cnt, 0);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }


    [ServiceImporter]
    public class VelocityFieldSegmentSource : IDisposable, ISegmentSource
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SegmentFieldSourceShaders shaders;

        Texture2dReadView fieldView;

        int rx, ry;
        cbData data;
        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Sequential layout keeps field order the same as the shader constant buffer; the order
        /// must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct cbData
        {
            public Int3 TextureDim;
            public float DirectionScale;
            public Vector3 InvTextureDim;
        }


        /// <summary>
        /// Fixed options: never colored and never extruded.
        /// </summary>
        public LineSegmentSourceOptions Options
        {
            get
            {
                return new LineSegmentSourceOptions()
                {
                    EnableColor = false,
                    AllowExtrusion = false,
                    OutputTopology = LineSegmentSourceOutputTopology.PointFromTo
                };
            }
        }

        public VelocityFieldSegmentSource(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SegmentFieldSourceShaders>(SchaderCollectionStorage.NoCaching);
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.field2dsegmentsource", "Field2dSource", "Direct3D11", SubCategory = "LineSegment", Author = "jdoe", Help = "")]
        [Operator(false)]
        public ISegmentSource This(Texture2dReadView fieldView, float DirectionScale = 1, int resolutionX = 32, int resolutionY = 32)
        {
            this.fieldView = fieldView;
            this.rx = resolutionX;
            this.ry = resolutionY;
            this.data.DirectionScale = DirectionScale;
            return this;
        }

        public bool Enabled
        {
            get { return this.fieldView != null; }
        }

        public void Attach(RenderLayerContext layerContext, ref LineSegmentRendererOptions options)
        {
            // The texture size is read at each Attach, so resizing the field needs no rebuild.
            this.data.TextureDim.X = fieldView.Size.Width;
            this.data.TextureDim.Y = fieldView.Size.Height;
            // Inverse grid step: a 32 by 32 grid gives 1/32, or 0.03125, per cell. A resolution of
            // 0 divides by zero and gives infinity.
            this.data.InvTextureDim.X = 1f / rx;
            this.data.InvTextureDim.Y = 1f / ry;

            var context = layerContext.GraphicsContext;

            context.AttachNullLayout(D3D.PrimitiveTopology.PointList);

            context.ResourceBindings.AttachTextureReadView(this.fieldView, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(this.cbuffer, 0, ResourceBindingStageFlags.Vertex);
            // The data is written after binding, in the same Attach, so the shader sees this
            // frame's values.
            context.WriteConstantBuffer(this.cbuffer, ref this.data);

            if (options.GenerateTexCoord)
                context.SetPipelineState(this.shaders.Get2dFieldViewSolidColorGradient(options.PixelShader));
            else
                context.SetPipelineState(this.shaders.Get2dFieldViewSolidColor(options.PixelShader));
        }

        public void Draw(RenderLayerContext layerContext)
        {
            // One point per column, instanced once per row, giving rx times ry segments.
            layerContext.GraphicsContext.DrawPointsInstanced(rx, ry);
        }

        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref this.cbuffer);
        }
    }


    #endregion
}
