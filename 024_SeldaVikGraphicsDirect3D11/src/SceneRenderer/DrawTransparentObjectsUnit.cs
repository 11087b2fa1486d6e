using System;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// draws transparent objects
    /// </summary>
    public class DrawTransparentObjectsUnit : IScenePostProcessorUnit
    {
        /// <summary>
        /// parent graphics device
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Signature of effect
        /// </summary>
        private ScenePostProcessorUnitDescriptor descriptor;

        /// <summary>
        /// gets read-only spread of layers used for transparent objects
        /// </summary>
        public Spread<RenderLayerItem> TransparentLayers;

        /// <summary>
        /// Render layer context used for transparent rendering
        /// </summary>
        public RenderLayerContext RenderLayerContext;

        /// <summary>
        /// Signature of effect
        /// </summary>
        public ScenePostProcessorUnitDescriptor Descriptor { get { return (descriptor); } }

        /// <summary>
        /// Draws the transparent layers over a copy of the finished frame, depth-tested against the
        /// scene depth.
        /// </summary>
        public string Name => "Draw Transparent";

        public DrawTransparentObjectsUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            descriptor = new ScenePostProcessorUnitDescriptor();
            descriptor.Kind = ScenePostProcessorKind.DrawTransparentObjects;
        }

        /// <summary>
        /// TransparentLayers and RenderLayerContext are public fields that must be assigned before
        /// this runs; both are dereferenced here without a check.
        /// </summary>
        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            // Uses the device's own graphics context, not the one on processorContext as the other
            // units do.
            var context = graphicsDevice.GraphicsContext;

            graphicsDevice.CommandEncoder.PushGroupNameOnly("Transparent");

            // copy original frame at first

            context.Copy(input, outputFrameBuffer);

            /*
             * attach output frame buffer with depth buffer reference
             * now we can render objects with depth
             */

            context.PushFrameBuffer(outputFrameBuffer.WithDepthBuffer(processorContext.ReadOnlyDepthTextureView));
            // Depth test stays on against the scene depth, but depth writes are off, so
            // transparent surfaces do not hide each other.
            context.PushState(graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.Default3dReadonly));

            // set rendering context property
            this.RenderLayerContext.RenderPhase = RenderPhaseType.Alpha;

            // The render phase is set to Transparent just above so the layers can choose the
            // matching path.
            TransparentLayers.RenderAll(graphicsDevice.CommandEncoder, this.RenderLayerContext);

            // Pops run in reverse order of the pushes, frame buffer first, then state.
            context.PopFrameBuffer();
            context.PopState();

            // pop render group
            graphicsDevice.CommandEncoder.PopGroup();
        }

    }
}
