/*
 * Draws one geometry using the cube map shader's object-space pipeline and a texture view. The
 * constructor loads the cubemap shader collection. Node stores its inputs in fields and returns a
 * command bound to Draw. When that command runs, Draw fetches the pipeline and binding context,
 * attaches the geometry, binds the texture view to pixel slot 0 and draws. Dispose releases the
 * shader collection.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SeldaVik.Core.Collections;
    using SharpDX;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics;
    using SharpDX.Direct3D11;
    using Core.Graphics;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using Core.Attributes;
    using Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11.Algorithms;
    using SharpDX.DXGI;
    using Core;

    [ServiceImporter]
    public class TextureCubeLayer : IDisposable
    {
        public TextureCubeLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<CubemapShaders>();
        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawcubetexture", "DrawCubeTexture", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe")]
        [Operator(false)]
        public RenderLayerItem Node(
            RenderState renderState,
            Geometry geometry,
            Matrix transform,
            Texture2dReadView textureView)
        {
            // These are only cached; Draw reads them when the command runs.
            this.renderState = renderState;
            this.geometry = geometry;
            this.textureReadView = textureView;
            this.transform = transform;

            return RenderLayerItem.Command(
                "Draw Texture Cube",
                 Draw
                );
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // Without geometry, nothing is drawn.
            if (this.geometry != null)
            {
                Direct3D11GraphicsContext context = layerContext.GraphicsContext;
                GeometryBindingContext bindingContext;
                // The pipeline and binding context are requested anew on each draw rather than
                // kept in fields.
                PipelineState pipeline = 
                    shaders.GetCubeMapObjectSpace(out bindingContext);

                // If the geometry cannot be attached, no state is pushed and nothing is drawn,
                // which keeps Push and Pop paired inside this block.
                if (context.TryAttachGeometry(this.geometry, bindingContext))
                {
                    if (this.renderState != null)
                    {
                        context.PushState(this.renderState);
                    }

                    context.SetPipelineStateRef(ref pipeline);

                    // The transform field is passed by reference directly.
                    layerContext.SetWorldMatrix(context, ref transform);

                    // The texture view goes to shader-resource slot 0 of the pixel stage.
                    context.ResourceBindings.AttachTextureReadView(textureReadView, 0, ResourceBindingStageFlags.Pixel);

                    this.geometry.Draw(context);

                    if (this.renderState != null)
                    {
                        context.PopState();
                    }
                }
            }
        }

        #region Disposing
        public void Dispose()
        {
            // Only the shader collection is released here; the geometry and texture view come in
            // through Node and are not disposed by this class.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
        #endregion

        private Direct3D11GraphicsDevice graphicsDevice;
        private CubemapShaders shaders;
        
        private RenderState renderState;
        private Geometry geometry;
        private Matrix transform;
        private Texture2dReadView textureReadView;
    }
}
