/*
 * Node around a GodRaysEffect. It takes the input texture, a light position (0.5, 0.5 by default),
 * a sample count (ThirtyTwo by default), and decay, density, weight and exposure values. Each call
 * prepares the effect with all of them, passes its Apply to the device's command encoder as "God
 * Rays" and returns the effect's read view. One effect instance serves every call and is disposed
 * with the node.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GodRays : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GodRaysEffect effect;

        public GodRays(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;

            this.effect = new GodRaysEffect(graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.godrays",
            "GodRays",
            "Direct3D11",
            SubCategory = "Compositing",
            Author = "daldetro",
            Help = ""
            )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            Texture2dReadView input,
            [Default(new float[] { 0.5f, 0.5f })] Vector2 lightPosition,
            GodRaysShaders.SampleCount sampleCount = GodRaysShaders.SampleCount.ThirtyTwo,
            float illuminationDecay = 0.5f,
            float density = 0.1f,
            float weight = 0.2f,
            float decay = 1f,
            float exposure = 1f
            )
        {
            // Enabled is tested before null here. Either way a disabled call returns its input,
            // and an enabled call with a null input returns null.
            if (!enabled) return input;
            if (input == null) return null;

            // Prepare receives every parameter before the render delegate is handed over.
            this.effect.Prepare(input, lightPosition, sampleCount, illuminationDecay, density, weight, decay, exposure);
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("God Rays", this.effect.Apply);

            return this.effect.ReadView;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
