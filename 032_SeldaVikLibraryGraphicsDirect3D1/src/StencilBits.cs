/*
 * Renders a spread of parent render layers with the stencil reference set to a material bit mask.
 * Do stores the glow mode and the shadow, unlit and planar-reflection switches in options, keeps
 * the parent layers, and returns a render command bound to Apply. Apply builds the mask from
 * options and swaps it in as the stencil reference. It then renders the parents through the
 * device's command encoder and restores the previous reference.
 */
using System;
using SharpDX;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Core.Graphics;

using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class StencilBits
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Spread<RenderLayerItem> parentLayers;
        private StencilMaterialOptions options;

        public StencilBits(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice is null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.stencilbits", "StencilMaterial", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = ""), Operator(false)]
        public RenderLayerItem Do(Spread<RenderLayerItem> parentLayers, GlowPassMode glowMode, bool receiveShadow = true, bool forceUnlit = false, bool receivePlaneReflection = true)
        {
            options.GlowMode = glowMode;
            // receiveShadow is stored inverted, so the default of true leaves the shadow bit
            // clear.
            options.DisableShadowReceiver = !receiveShadow;
            options.Unlit = forceUnlit;
            options.EnablePlanarReflection = receivePlaneReflection;

            this.parentLayers = parentLayers;

            return RenderLayerItem.Command("Set Stencil Materials", Apply);
        }

        void Apply(RenderLayerContext layerContext)
        {
            StencilMaterialBits material = StencilMaterialBits.None;

            // GlowMode holds one value, so at most one of the two glow bits is set, and other
            // modes add neither. For example, Force with receiveShadow false and the other
            // defaults gives ForceToGlowPass | DisableShadowReceive | AddPlanarReflection.
            if (options.GlowMode == GlowPassMode.Force)
            {
                material |= StencilMaterialBits.ForceToGlowPass;
            }
            if (options.GlowMode == GlowPassMode.Ignore)
            {
                material |= StencilMaterialBits.IgnoreInGlowPass;
            }
            if (options.DisableShadowReceiver)
            {
                material |= StencilMaterialBits.DisableShadowReceive;
            }
            if (options.Unlit)
            {
                material |= StencilMaterialBits.NoShading;
            }
            if (options.EnablePlanarReflection)
            {
                material |= StencilMaterialBits.AddPlanarReflection;
            }

            // The previous reference is saved and restored after the parents render, so layers
            // drawn afterwards keep their own stencil value.
            int stencil = layerContext.GraphicsContext.GetStencilReference();
            layerContext.GraphicsContext.SetStencilReference((int)material);
            parentLayers.RenderAll(graphicsDevice.CommandEncoder, layerContext);
            layerContext.GraphicsContext.SetStencilReference(stencil);
        }
    }
}
