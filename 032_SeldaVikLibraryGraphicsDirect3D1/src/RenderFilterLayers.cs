/*
 * Wraps child layers in a group filtered by render phase. The builder method picks one phase
 * (shadow map, reflection or environment), and a flag decides whether the children take part in
 * it. The builders only store the children, flag and phase in shared fields and return a group
 * bound to Apply or ApplyUnique, so the last builder called on an instance sets the filter for all
 * its groups. Apply renders in every phase and skips only the chosen phase when disabled.
 * ApplyUnique renders only in the chosen phase, and only when enabled.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;
    using SeldaVik.Runtime.Attributes;
    using System;
    using SharpDX;

    [ServiceImporter]
    public class RenderFilterLayers
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private Spread<RenderLayerItem> parentLayers;
        private bool enabled;
        /// <summary>
        /// The phase the filter acts on, set by the last builder method called.
        /// </summary>
        private RenderPhaseType phaseType;

        public RenderFilterLayers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }

            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.shadowonly", "ShadowsOnly", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem DepthOnly(Spread<RenderLayerItem> parentLayers, bool castShadows = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castShadows;

            phaseType = RenderPhaseType.ShadowMap;

            // ApplyUnique renders nothing outside the shadow map phase, so these children appear
            // only in shadow passes.
            return RenderLayerItem.Group("Shadow Only", this.ApplyUnique);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.castshadows", "CastShadows", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem CastShadows(Spread<RenderLayerItem> parentLayers, bool castShadows = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castShadows;

            phaseType = RenderPhaseType.ShadowMap;

            // With castShadows false, the children are skipped in the shadow map phase but still
            // render in every other phase.
            return RenderLayerItem.Group("Cast Shadow Filter", this.Apply);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.castreflections", "CastReflections", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem CastReflections(Spread<RenderLayerItem> parentLayers, bool castReflections = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castReflections;

            phaseType = RenderPhaseType.Reflection;

            // Same filter as CastShadows, applied to the reflection phase.
            return RenderLayerItem.Group("Cast Reflection Filter", this.Apply);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.castenvironment", "CastEnvironment", "Direct3D11", SubCategory = "RenderLayers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public RenderLayerItem CastEnvironment(Spread<RenderLayerItem> parentLayers, bool castEnvironment = true)
        {
            this.parentLayers = parentLayers;
            this.enabled = castEnvironment;

            phaseType = RenderPhaseType.Environment;

            // Same filter applied to the environment phase.
            return RenderLayerItem.Group("Cast Environment Filter", this.Apply);
        }

        private void Apply(RenderLayerContext layerContext)
        {
            // In the chosen phase the children render only if enabled; for example,
            // CastReflections with false skips the reflection pass.
            if (layerContext.RenderPhase == phaseType)
            {
                if (this.enabled)
                {
                    this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
                }
            }
            else
            {
                // Any other phase renders the children regardless of the flag.
                this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
            }
        }

        private void ApplyUnique(RenderLayerContext layerContext)
        {
            // There is no else branch, so nothing renders outside the chosen phase.
            if (layerContext.RenderPhase == phaseType)
            {
                if (this.enabled)
                {
                    this.parentLayers.RenderAll(this.graphicsDevice.CommandEncoder, layerContext);
                }
            }
        }
    }
}
