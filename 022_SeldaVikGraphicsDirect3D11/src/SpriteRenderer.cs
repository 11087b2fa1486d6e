/*
 * Draws sprites supplied by an ISpriteSource, using settings held in public fields. Draw turns
 * those fields into SpriteSinkFlags and binds the screen-space maps and a sampler for the geometry
 * stage. It then lets the source attach its data and pipeline for those flags. After that it binds
 * the sprite texture, sampler and per-draw constants, sets the world matrix, calls the source's
 * Draw, unbinds read views and pops the optional state. The five constant buffers are created once
 * and rewritten each time they are bound.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    public class SpriteRenderer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private DynamicConstantBuffer radiusBuffer;
        private DynamicConstantBuffer colorBuffer;
        private DynamicConstantBuffer clipValueBuffer;
        private DynamicConstantBuffer sliceInfoBuffer;
        private DynamicConstantBuffer fogBuffer;

        /// <summary>
        /// These fields are read on every Draw. A null textureReadView turns off both texture
        /// flags.
        /// </summary>
        public Texture2dReadView textureReadView;
        public Matrix transform;
        public Color4 color;
        public float radius;
        public bool enableAlphaClip;
        public float alphaClipValue;
        public bool enableShading;
        public bool enableFog;
        public SceneFogSettings fogSettings;

        public Texture2dReadView screenSpaceColorMap;
        public Texture2dReadView screenSpaceSizeMap;

        public SpriteRenderer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            radiusBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            clipValueBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            sliceInfoBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
            fogBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SceneFogSettings>();
        }

        public void Draw(RenderLayerContext layerContext, ISpriteSource spriteSource, RenderState renderState)
        {
            // A null or disabled source binds nothing and pushes no state.
            if (spriteSource != null && spriteSource.Enabled)
            {
                var context = layerContext.GraphicsContext;

                if (renderState!=null)
                {
                    context.PushState(renderState);
                }

                SpriteSinkFlags sinkFlags = SpriteSinkFlags.None;

                if (textureReadView != null)
                {
                    sinkFlags |= SpriteSinkFlags.SpriteTexture;

                    // More than one slice marks the texture as an array. A single-slice texture
                    // counts as a plain texture.
                    if (textureReadView.ArraySize > 1)
                        sinkFlags |= SpriteSinkFlags.SpriteTextureArray;
                }

                if (enableAlphaClip)
                    sinkFlags |= SpriteSinkFlags.AlphaClip;

                if (enableShading)
                    sinkFlags |= SpriteSinkFlags.EnableShading;

                if (enableFog)
                    sinkFlags |= SpriteSinkFlags.EnableFog;

                // The linear-clamp sampler goes to geometry slot 0 whether or not any screen-space
                // map is set.
                context.ResourceBindings.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                    0, ResourceBindingStageFlags.Geometry);

                // The screen-space color map uses geometry slot 1 and the size map uses slot 0.
                // The detach below clears both slots.
                if (screenSpaceColorMap != null)
                {
                    sinkFlags |= SpriteSinkFlags.ScreenSpaceColorEnabled;
                    context.ResourceBindings.AttachTextureReadView(
                        screenSpaceColorMap, 1,
                        ResourceBindingStageFlags.Geometry);
                }

                if (screenSpaceSizeMap != null)
                {
                    sinkFlags |= SpriteSinkFlags.ScreenSpaceSizeEnabled;
                    context.ResourceBindings.AttachTextureReadView(
                        screenSpaceSizeMap, 0,
                        ResourceBindingStageFlags.Geometry);
                }


                // bind data and consumer.
                spriteSource.Attach(layerContext, sinkFlags);

                if (textureReadView != null)
                {
                    context.ResourceBindings.AttachTextureReadView(
                        textureReadView, 0, ResourceBindingStageFlags.Pixel);
                    context.ResourceBindings.AttachSampler(
                    graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                    0, ResourceBindingStageFlags.Pixel);


                    // For texture arrays the slice count is written as well as the clip value.
                    if (textureReadView.ArraySize > 1)
                    {
                        // For an 8-slice array, the value 8 is written and bound at pixel slot 2.
                        int size = textureReadView.ArraySize;
                        context.WriteConstantBuffer(sliceInfoBuffer, ref size);
                        context.ResourceBindings.AttachConstantBuffer(sliceInfoBuffer, 2, ResourceBindingStageFlags.Pixel);
                    }
                    // The clip value is bound only when a texture is present. The source's
                    // AlphaClip option also requires the texture flag.
                    if (enableAlphaClip)
                    {
                        context.WriteConstantBuffer(clipValueBuffer, ref alphaClipValue);
                        context.ResourceBindings.AttachConstantBuffer(clipValueBuffer, 1, ResourceBindingStageFlags.Pixel);
                    }
                }

                // Fog settings go to pixel slot 3, and only when fog is enabled.
                if (enableFog)
                {
                    context.WriteConstantBuffer(fogBuffer, ref fogSettings);
                    context.ResourceBindings.AttachConstantBuffer(fogBuffer, 3, ResourceBindingStageFlags.Pixel);
                }

                // Radius goes to geometry slot 0 and color to pixel slot 0. Both are rewritten on
                // every draw.
                layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref transform);
                context.WriteConstantBuffer(radiusBuffer, ref radius);
                context.ResourceBindings.AttachConstantBuffer(radiusBuffer, 0, ResourceBindingStageFlags.Geometry);

                context.WriteConstantBuffer(colorBuffer, ref color);
                context.ResourceBindings.AttachConstantBuffer(colorBuffer, 0, ResourceBindingStageFlags.Pixel);

                spriteSource.Draw(layerContext);


                // detach color and size maps.
                context.ResourceBindings.DetachResourceReadViews(0, 2, ResourceBindingStageFlags.Geometry);
                // This clears pixel slot 0, where the sprite texture was bound.
                context.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Pixel);

                // The state is popped only if it was pushed above.
                if (renderState!=null)
                {
                    context.PopState();
                }
            }
        }

        /// <summary>
        /// Releases the five constant buffers created in the constructor.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref fogBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref radiusBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref clipValueBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref sliceInfoBuffer);
        }
    }
}
