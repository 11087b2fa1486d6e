/*
 * Draws one geometry many times in a single instanced call, and the vertex shader reads
 * per-instance transforms and colors from two structured buffers. The element counts of both
 * buffers are written into a constant buffer so the shader knows each buffer's size. InstanceMode
 * decides how many instances are drawn. SolidColor only stores the inputs, and Draw runs later
 * through the returned command. Draw does nothing unless the geometry and both views are set.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;

    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;

    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    [ServiceImporter]
    public class SolidColorBufferLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        SolidColorBufferShaders shaders;
           
        /// <summary>
        /// The single pipeline fetched in the constructor. TryAttachGeometry checks the geometry
        /// against its binding context.
        /// </summary>
        PipelineState pipelineModulo;

        /// <summary>
        /// Four ints on vertex slot 1. Only X (transform count) and Y (color count) are filled, and
        /// Z and W stay 0.
        /// </summary>
        DynamicConstantBuffer elementCountBuffers;

        RenderState renderState;

        Geometry geometry;

        InstanceMode instanceMode;
        int instanceCount;

        StructuredBufferReadView transformView;
        StructuredBufferReadView colorView;

        
        public SolidColorBufferLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SolidColorBufferShaders>(SchaderCollectionStorage.Default);

            pipelineModulo = shaders.GetPipelineState(out bindingContext);

            this.elementCountBuffers = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Int4>();            
        }

        int[] elements = new int[2];

        #region OperatorNode Node
        [MetadataAttribute
        (
            "flt.library.graphics.direct3d11.layers.solidcolorinstanced",
            "SolidColorInstanced",
            "RenderLayers",
            SubCategory = "Drawing",
            Author = "daldetro",
            Help = ""
        )]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor
        (
            RenderState renderState,
            Geometry geometry,
            InstanceMode instanceMode,
            int instanceCount,
            StructuredBufferReadView transformView,
            StructuredBufferReadView colorView
        )
        {
            this.renderState = renderState;

            this.geometry = geometry;

            this.instanceMode = instanceMode;
            this.instanceCount = instanceCount;
            this.transformView = transformView;
            this.colorView = colorView;

            return RenderLayerItem.Command("Solid Color Instanced", Draw);
        }
        #endregion

        private void Draw(RenderLayerContext layerContext)
        {            
            if (geometry != null && transformView != null && colorView != null)
            {

                Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

                // The counts are written on each Draw, before the geometry is attached.
                Int4 elems = new Int4();
                elems.X = transformView.ElementCount;
                elems.Y = colorView.ElementCount;
                ctx.WriteConstantBuffer(elementCountBuffers, ref elems);

                if (ctx.TryAttachGeometry(this.geometry, bindingContext))
                {
                    if (renderState != null)
                    {
                        ctx.PushState(renderState);
                    }
                    ctx.SetPipelineState(pipelineModulo);

                    ctx.ResourceBindings.AttachConstantBuffer(elementCountBuffers, 1, ResourceBindingStageFlags.Vertex);
                    // Transforms go to vertex read slot 0 and colors to slot 1, the same order as
                    // X and Y in the count buffer.
                    ctx.ResourceBindings.AttachBufferReadView(transformView, 0, ResourceBindingStageFlags.Vertex);
                    ctx.ResourceBindings.AttachBufferReadView(colorView, 1, ResourceBindingStageFlags.Vertex);

                    // The manual instanceCount is the starting value and stays in place for Manual
                    // and any other mode not handled below. For 10 transforms and 3 colors,
                    // TransformBuffer gives 10 and ColorBuffer gives 3. MaximumSize gives
                    // SpreadMax of the two, which is 10.
                    int instances = instanceCount;

                    switch (instanceMode)
                    {
                        case InstanceMode.TransformBuffer:
                            instances = transformView.ElementCount;
                            break;
                        case InstanceMode.ColorBuffer:
                            instances = colorView.ElementCount;
                            break;

                        case InstanceMode.MaximumSize:
                            instances = SpreadUtilities.SpreadMax(colorView.ElementCount, transformView.ElementCount);
                            break;

                        default:
                            break;
                    }
                    this.geometry.DrawInstanced(ctx, instances);

                    // The render state push and pop happen only when the geometry attached, so
                    // they stay paired.
                    if (renderState != null)
                    {
                        ctx.PopState();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the count buffer and releases the shader collection, so Draw must not run
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.elementCountBuffers);
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Selects where Draw takes the instance count from. Manual has no case of its own and uses
        /// the instanceCount input.
        /// </summary>
        public enum InstanceMode
        {
            MaximumSize,
            TransformBuffer,
            ColorBuffer,
            Manual
        }
    }

}
