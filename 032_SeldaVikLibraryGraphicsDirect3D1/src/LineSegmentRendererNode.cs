/*
 * Wraps a LineSegmentRenderer as a render layer. SolidColor copies the shading inputs straight
 * onto the renderer, keeps the source, extruder and render state, and returns a command bound to
 * Draw. When that command runs, Draw hands the stored source, extruder and state to the renderer
 * unless the layer is disabled. Dispose passes disposal on to the renderer.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;

using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class LineSegmentRendererNode : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        LineSegmentRenderer renderer;

        bool enabled = false;
        RenderState renderState;
        SeldaVik.Graphics.Direct3D11.ISegmentSource source;
        ISegmentExtruder extruder;

        public LineSegmentRendererNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.renderer = new LineSegmentRenderer(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.segments", "DrawLineSegments", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem SolidColor([Default(true)] bool enabled, RenderState renderState, SeldaVik.Graphics.Direct3D11.ISegmentSource source, ISegmentExtruder extruder, Matrix transform, Texture1dReadView gradientTexture, SamplerState gradientSampler, [Default(1f)] Color4 color, float gradientOffset)
        {
            this.enabled = enabled;
            this.renderState = renderState;
            this.source = source;
            this.extruder = extruder;

            // Renderer inputs are written on every call, whether or not the layer is enabled; only
            // the draw itself is skipped.
            this.renderer.color = color;
            this.renderer.transform = transform;
            this.renderer.textureReadView = gradientTexture;
            this.renderer.gradientOffset = gradientOffset;
            this.renderer.gradientSampler = gradientSampler;

            return RenderLayerItem.Command("Draw Line Segments", this.Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            // With the layer disabled the command does nothing, so the renderer never sees the
            // source, extruder or render state.
            if (!this.enabled)
                return;

            this.renderer.Draw(layerContext, this.source, this.extruder, this.renderState);
        }

        public void Dispose()
        {
            this.renderer.Dispose();
        }
    }
}
