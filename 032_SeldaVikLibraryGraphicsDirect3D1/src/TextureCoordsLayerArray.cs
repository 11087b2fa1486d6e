/*
 * Draws a spread of geometries with a shader set that displays texture coordinates, making one
 * draw per slice. The constructor loads the texcoord shader collection, picks pipeline states and
 * creates two dynamic constant buffers. SolidColor only stores its inputs in fields and returns a
 * command bound to Draw, so Draw later renders with whatever the latest SolidColor call stored.
 * For each slice, Draw uploads the texture transform to the vertex stage and an opacity value to
 * the pixel stage, sets the world matrix and draws. Dispose releases the shader collection and
 * both buffers.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SeldaVik.Core.Collections;
    using SharpDX;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics;
    using Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using Core.Attributes;
    using Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11.Algorithms;
    using Core;

    [ServiceImporter]
    public class TextureCoordsLayerArray : IDisposable
    {
        public TextureCoordsLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            // A null device fails at once, because every later step creates shaders and buffers
            // through it.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // The shader collection comes from the device's factory and is handed back through
            // Release in Dispose.
            this.uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>();
            this.pipeline = this.uvShaders.GetDrawUvPipelineState(out this.bindingContext);
            this.pipelineAlpha = this.uvShaders.GetDrawUvAlphaPipelineState(out this.bindingContext);
            this.pipelineScreenSpace = this.uvShaders.GetDrawUvAlpha_ScreenSpace_PipelineState(out this.bindingContext);
            // Per-slice constant buffers: a Matrix for the vertex-stage texture transform and a
            // Vector2 for the pixel stage, both rewritten on every draw.
            this.texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            this.psBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawuvarray", "DrawUVArray", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe")]
        [Operator(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            bool screenSpace,
            [Default(true)]
            bool applyAsTiling,
            [Default(1.0f)]
            Spread<float> opacity)
        {
            // Inputs are only cached here; nothing is drawn until the returned command runs Draw.
            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.screenSpace = screenSpace;
            this.applyAsTiling = applyAsTiling;
            this.opacity = opacity;

            return RenderLayerItem.Command(
                "Draw Uv Array",
                 Draw
                );
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // If the geometry, transform or texture-transform spread is missing, the whole layer
            // draws nothing.
            if (this.geometry == null) return;
            if (this.transform == null) return;
            if (this.textureTransform == null) return;

            // The loop runs up to the count SpreadMax returns and indexes every spread with the
            // same slice index.
            int sliceCount = 
                SpreadUtilities.SpreadMax(this.geometry, this.transform, this.textureTransform);
            Direct3D11GraphicsContext context = layerContext.GraphicsContext;

            // screenSpace selects the screen-space pipeline; otherwise the alpha pipeline is used.
            context.SetPipelineState( screenSpace ? pipelineScreenSpace : pipelineAlpha );

            // A supplied render state is pushed here and popped after the loop. Without one, only
            // the blend state is set to the Normal preset, nothing is pushed, and so nothing is
            // popped.
            if (renderState != null)
            {
                context.PushState(renderState);
            }
            else
            {
                ((SharpDX.Direct3D11.DeviceContext)context).OutputMerger.SetBlendState(graphicsDevice.RenderStates.Blend.GetState(BlendStatePreset.Normal));
            }

            // Both buffers are bound to slot 0 of their stage once before the loop; the loop only
            // rewrites their contents.
            context.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);
            context.ResourceBindings.AttachConstantBuffer(psBuffer, 0, ResourceBindingStageFlags.Pixel);

            for (int i = 0; i < sliceCount; i++)
            {
                // Slices whose geometry cannot be attached with the binding context are skipped.
                if (context.TryAttachGeometry(this.geometry[i], bindingContext))
                {
                    Matrix texTransform = textureTransform[i];

                    // With applyAsTiling, TextureTiling.ApplyToMatrix adjusts the copied texture
                    // transform before upload.
                    if (applyAsTiling)
                    {
                        Core.Graphics.TextureTiling.ApplyToMatrix(ref texTransform);
                    }

                    // The copy is transposed before upload, matching HLSL's default column-major
                    // packing of the row-major SharpDX matrix.
                    texTransform.Transpose();
                    context.WriteConstantBuffer(texTransformBuffer, ref texTransform);

                    // X stays zero and Y carries the slice opacity, so an opacity of 0.5 uploads
                    // (0, 0.5).
                    Vector2 color = Vector2.Zero;
                    color.Y = opacity[i];
                    context.WriteConstantBuffer(psBuffer, ref color);


                    Matrix worldTransform = transform[i];
                    layerContext.SetWorldMatrix(context, ref worldTransform);
                        


                    geometry[i].Draw(context);
                }
            }


            // Pops only the state that was pushed above.
            if (renderState != null)
            {
                context.PopState();
            }
        }

        #region Disposing
        public void Dispose()
        {
            // Returns the shader collection to the factory and disposes both constant buffers.
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            Core.Utilities.SafeDispose(ref this.texTransformBuffer);
            Core.Utilities.SafeDispose(ref this.psBuffer);
        }
        #endregion

        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;

        private PipelineState pipeline;
        private PipelineState pipelineAlpha;
        private PipelineState pipelineScreenSpace;

        private DynamicConstantBuffer texTransformBuffer;
        private DynamicConstantBuffer psBuffer;

        private TexcoordShaders uvShaders;
        
        /// <summary>
        /// Inputs captured by SolidColor and read by Draw; they keep their last values until the
        /// next call.
        /// </summary>
        private RenderState renderState;
        private Spread<Geometry> geometry;
        private Spread<Matrix> transform;
        private Spread<Matrix> textureTransform;
        private bool screenSpace;
        private bool applyAsTiling;
        private Spread<float> opacity;
    }
}
