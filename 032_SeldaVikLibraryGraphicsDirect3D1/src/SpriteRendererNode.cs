/*
 * Wraps a sprite renderer as a render-layer operator. Each call to SolidColor copies its inputs
 * onto the renderer and into fields, then returns a command bound to Draw. Draw runs later, when
 * the layer command executes, and reads whatever the most recent SolidColor call left behind. The
 * node's settings are therefore shared state between the operator call and the deferred draw.
 * Dispose releases the renderer.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using SeldaVik.Core;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class SpriteRendererNode : IDisposable
    {
        private SpriteRenderer renderer;
        private bool enabled = false;
        private RenderState renderState;
        private int spriteCount;
        private ISpriteSource spriteSource;

        /// <summary>
        /// One renderer is created per node and reused for every call, so its properties carry over
        /// from call to call until they are overwritten.
        /// </summary>
        public SpriteRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.renderer = new SpriteRenderer(graphicsDevice);
        }

        [Operator]
        [Metadata("flt.library.graphics.direct3d11.layers.sprites", "DrawSprites", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        public RenderLayerItem SolidColor(
             [Default(true)] bool enabled
            ,RenderState renderState
            ,ISpriteSource spriteSource
            ,int spriteCount
            ,Matrix transform
            ,Texture2dReadView texture
            ,bool enableShading
            ,[Default(1f)] Color4 color
            ,[Default(.1f)]float radius
            ,bool enableAlphaClip
            ,[Default(1f)] float alphaClipValue
            , bool enableFog
            , SceneFogSettings fogSettings
            , Texture2dReadView screenSpaceColorMap
            , Texture2dReadView screenSpaceSizeMap
            )
        {
            // These four values are not used now; Draw reads them only when the returned command
            // is executed.
            this.enabled = enabled;
            this.renderState = renderState;
            this.spriteCount = spriteCount;
            this.spriteSource = spriteSource;

            // Every renderer property is reassigned on each call, so no setting from an earlier
            // call survives except through the renderer object itself.
            renderer.color = color;
            renderer.transform = transform;
            renderer.radius = radius;
            renderer.textureReadView = texture;
            renderer.enableAlphaClip = enableAlphaClip;
            renderer.alphaClipValue = alphaClipValue;
            renderer.enableShading = enableShading;
            renderer.screenSpaceColorMap = screenSpaceColorMap;
            renderer.screenSpaceSizeMap = screenSpaceSizeMap;

            renderer.enableFog = enableFog;
            renderer.fogSettings = fogSettings;

            // The command holds a reference to Draw, not a copy of the values, so a later
            // SolidColor call made before the command runs changes what gets drawn.
            return RenderLayerItem.Command("Draw Sprites", Draw);
        }

        private void Draw(RenderLayerContext layerContext)
        {
            // When the node is disabled, the command is still returned and queued but draws
            // nothing.
            if (enabled)
            {
                renderer.Draw(layerContext,spriteSource,renderState);
            }
        }

        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref renderer);
        }
    }
}
