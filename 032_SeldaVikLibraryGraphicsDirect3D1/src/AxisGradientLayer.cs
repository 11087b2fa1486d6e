/*
 * Draws each geometry slice with a one-dimensional texture sampled along a chosen axis, scaled and
 * offset per slice. SolidColor only stores its inputs in fields and returns a render command. The
 * layer renderer calls Draw later, and Draw reads those fields, so it uses the values from the
 * latest SolidColor call. The shader collection and the two-float constant buffer are created once
 * in the constructor and shared by every draw until Dispose releases them.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D11;

    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Maths;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;

    [ServiceImporter]
    public class AxisGradientLayer : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;

        /// <summary>
        /// Holds one Vector2 per draw, with X as the scale and Y as the offset, rewritten before
        /// each slice is drawn.
        /// </summary>
        DynamicConstantBuffer dataBuffer;
        AxisGradientShaders shaders;

        RenderState renderState;

        SamplerState samplerState;

        Spread<Geometry> geometry;
        Spread<Matrix> transform;

        Spread<Texture1dReadView> textureReadView;
        Spread<SeldaVik.Core.Graphics.Axis> axis;
        Spread<float> offset;
        Spread<float> scale;

        public AxisGradientLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<AxisGradientShaders>(SchaderCollectionStorage.Default);
            dataBuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
            
            // TryAttachGeometry checks each geometry against this binding context in Draw.
            bindingContext = shaders.BindingContext;
        }

        #region OperatorNode Node
        [MetadataAttribute
        (
            "flt.library.graphics.direct3d11.layers.drawgradientaxis",
            "DrawGradientAxis",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = ""
        )]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor
        (
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Texture1dReadView> textureView,
            SamplerState samplerState,
            Spread<SeldaVik.Core.Graphics.Axis> axis,
            [DefaultAttribute(0f)]
            Spread<float> offset,
            [DefaultAttribute(1f)]
            Spread<float> scale
        )
        {
            this.renderState = renderState;

            this.geometry = geometry;
            this.samplerState = samplerState;
            this.textureReadView = textureView;

            this.transform = transform;

            this.scale = scale;
            this.offset = offset;
            this.axis = axis;

            return RenderLayerItem.Command("Draw Gradient Axis", Draw);
        }
        #endregion

        private void Draw(RenderLayerContext layerContext)
        {
            // The number of draws comes from SpreadMax over geometry, scale, offset, texture and
            // transform. Every spread is indexed with the same i.
            int drawCount = SpreadUtilities.SpreadMax(geometry, scale, offset, textureReadView, transform);
            
            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            // The constant buffer is bound once to pixel slot 0, and each slice then only
            // overwrites its contents.
            ctx.ResourceBindings.AttachConstantBuffer(dataBuffer, 0, ResourceBindingStageFlags.Pixel);
            
            // A null sampler input falls back to the device's LinearMirror preset on pixel sampler
            // slot 0.
            if (samplerState != null)
            {
                ctx.ResourceBindings.AttachSampler(samplerState, 0, ResourceBindingStageFlags.Pixel);
            }
            else
            {                
                ctx.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearMirror), 0, ResourceBindingStageFlags.Pixel);
            }
            
            for (int i = 0; i < drawCount; i++)
            {
                // A slice whose geometry is null or fails to attach to the binding context is
                // skipped entirely, including its render state push.
                if (geometry[i] != null && ctx.TryAttachGeometry(geometry[i], bindingContext))
                {
                    if (renderState != null)
                    {
                        // This push is paired with the PopState below inside the same branch, so
                        // the state stack stays balanced for each slice.
                        ctx.PushState(renderState);
                    }

                    ctx.SetPipelineState(shaders.GetPipeline(axis[i]));
                    layerContext.SetWorldMatrix(ctx, ref transform.GetSliceRef(i));

                    // For example, scale 2 and offset 0.5 write (2, 0.5). This write happens
                    // before the geometry draws, so the pixel shader reads this slice's values.
                    Vector2 data = new Vector2(scale[i], offset[i]);
                    ctx.WriteConstantBuffer(dataBuffer, ref data);

                    ctx.ResourceBindings.AttachTextureReadView(textureReadView[i], 0, ResourceBindingStageFlags.Pixel);
                    
                    geometry[i].Draw(ctx);

                    if (renderState != null)
                    {
                        ctx.PopState();
                    }
                }
            }

        }

        /// <summary>
        /// Releases the shader collection and disposes the constant buffer, so Draw must not run
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref dataBuffer);
        }
    }
}
