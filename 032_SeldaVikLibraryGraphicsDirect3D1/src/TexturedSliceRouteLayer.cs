/*
 * Draws a spread of textured geometries into array slices of the render target. It uses a pipeline
 * that routes each draw to a slice index held in a geometry-stage constant buffer. SolidColor
 * caches all inputs and returns a command bound to Draw. Draw binds the three constant buffers and
 * the sampler once and pushes the optional render state. Per slice it then writes the world
 * matrix, tinted color, texture transform and texture view, drawing once to indices[i] or once per
 * array slice when drawToAllSlices is set. Afterwards it detaches pixel read-view slot 0 and pops
 * the state.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using Core;
    using Core.Attributes;
    using SeldaVik.Core.Collections;
    using Core.Graphics;
    using SeldaVik.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using Runtime.Attributes;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;

    [ServiceImporter]
    public class TexturedSliceRouteLayer : IDisposable
    {
        public TexturedSliceRouteLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexturedShaders>();
            // The pipeline and binding context are fetched once and reused for every slice.
            this.pipeline = this.shaders.GetPipeline_Route_SliceIndex(out this.bindingContext);
            this.colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            this.ttBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Matrix>();
            // Three per-draw buffers: color for the pixel stage, texture transform for the vertex
            // stage, and a single int slice index for the geometry stage.
            this.sliceBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawtexturedsliceroute", "DrawTexturedSliceRoute", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            bool drawToAllSlices,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            Spread<int> indices,
            Spread<Texture2dReadView> textureView,
            SamplerState samplerState,
            [Default(1.0f)]
            Spread<Color4> color
            )
        {
            // These are only stored; Draw reads them when the command runs.
            this.renderState = renderState;
            this.drawToAllSlices = drawToAllSlices;
            this.geometry = geometry;
            this.color = color;
            this.samplerState = samplerState;
            this.textureReadView = textureView;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.indices = indices;            

            return RenderLayerItem.Command(
                "Draw Textured Slice Route",
                 Draw
                );
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // The loop count comes from SpreadMax over geometry, color, texture views, transforms
            // and indices, and each spread is indexed with the same i.
            int sliceCount = SpreadUtilities.SpreadMax(geometry, color, textureReadView, transform, indices);
            Direct3D11GraphicsContext context = layerContext.GraphicsContext;

            // Each buffer takes slot 0 in its own stage, so the three do not collide; they are
            // attached once and only rewritten inside the loop.
            context.ResourceBindings.AttachConstantBuffer(ttBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(sliceBuffer, 0, ResourceBindingStageFlags.Geometry);
            context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

            // One sampler serves every slice; the LinearWrap preset is used when none is given.
            if (this.samplerState != null)
            {
                context.ResourceBindings.AttachSampler(this.samplerState, 0, ResourceBindingStageFlags.Pixel);

            }
            else
            {
                context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearWrap), 0, ResourceBindingStageFlags.Pixel);
            }


            // The render state is pushed once for all slices and popped after the loop.
            if (renderState != null)
            {
                context.PushState(renderState);
            }

            for (int i = 0; i < sliceCount; i++)
            {
                // A null or unattachable geometry skips the slice before any buffer is written.
                if (this.geometry[i] == null) 
                { 
                    continue; 
                }

                if (!context.TryAttachGeometry(this.geometry[i], bindingContext))
                {
                    continue;
                }

                // The pipeline is set for each slice after its geometry attaches.
                context.SetPipelineState(pipeline);
                // The world matrix is passed by reference into the transform spread's own slice.
                layerContext.SetWorldMatrix(context, ref transform.GetSliceRef(i));


                // Alpha is scaled by the layer opacity on a copy; for example, 0.6 at opacity 0.5
                // becomes 0.3.
                Color4 color = this.color[i];
                color.Alpha *= layerContext.Opacity;
                context.WriteConstantBuffer<Color4>(this.colorBuffer, ref color);

                Matrix texTransform = textureTransform[i];

                // The copied texture transform gets the tiling adjustment and is then transposed,
                // matching HLSL's default column-major packing.
                Core.Graphics.TextureTiling.ApplyToMatrix(ref texTransform);

                texTransform.Transpose();
                context.WriteConstantBuffer(this.ttBuffer, ref texTransform);

                
                context.ResourceBindings.AttachTextureReadView(textureReadView[i], 0, ResourceBindingStageFlags.Pixel);

                // drawToAllSlices repeats the draw once per array slice of the current render
                // view. For example, an ArraySize of 6 gives six draws with slice indices 0 to 5,
                // and the indices spread is not read.
                if (drawToAllSlices)
                {
                    int sliceLength = layerContext.RenderView.View.Description.Texture2DArray.ArraySize;
                    for(int sliceIndex = 0; sliceIndex < sliceLength; sliceIndex++)
                    {
                        context.WriteConstantBuffer(this.sliceBuffer, sliceIndex);
                        this.geometry[i].Draw(context);
                    }
                }
                else
                {
                    // Otherwise, the slice comes from indices[i] and is written unchanged.
                    int sliceIndex = indices[i];
                    context.WriteConstantBuffer(this.sliceBuffer, sliceIndex);
                    this.geometry[i].Draw(context);
                }

                
            }

            // Removes the texture from pixel read-view slot 0 so it is not left bound after the
            // layer.
            context.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);

            if (renderState != null)
            {
                context.PopState();
            }
        }

        #region Disposing
        public void Dispose()
        {
            // Releases the shader collection and disposes all three constant buffers.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref this.ttBuffer);
            Core.Utilities.SafeDispose(ref this.colorBuffer);
            Core.Utilities.SafeDispose(ref this.sliceBuffer);
        }
        #endregion
        
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;

        private PipelineState pipeline;
        private DynamicConstantBuffer ttBuffer;
        private DynamicConstantBuffer colorBuffer;
        private DynamicConstantBuffer sliceBuffer;
        private TexturedShaders shaders;
        
        private RenderState renderState;
        private SamplerState samplerState;
        private bool drawToAllSlices;
        private Spread<Geometry> geometry;
        private Spread<Matrix> transform;
        private Spread<Matrix> textureTransform;
        private Spread<int> indices;
        private Spread<Texture2dReadView> textureReadView;
        private Spread<Color4> color;


        
    }
}
