/*
 * Node that prepares an IIREffect with the input texture and an amount (1 by default). It hands
 * the effect's Apply to the device's command encoder under "IIR" and returns the effect's read
 * view. The same effect object is reused on every call and disposed with the node.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class IIR : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IIREffect effect;

        public IIR(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.effect = new IIREffect(graphicsDevice);
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.iir",
            "IIR",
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
            [Default(1f)] float amount
            )
        {
            // Enabled is checked before null. A disabled call returns its input even when that is
            // null, and an enabled call with a null input returns null.
            if (!enabled) return input;
            if (input == null) return null;

            // The effect is prepared before its Apply is given to the encoder, so it carries this
            // call's input and amount.
            this.effect.Prepare(input, amount);
            this.graphicsDevice.CommandEncoder.EnqueueRenderCommandDelegate("IIR", this.effect.Apply);

            return this.effect.ReadView;
        }

        public void Dispose()
        {
            this.effect.Dispose();
        }
    }
}
