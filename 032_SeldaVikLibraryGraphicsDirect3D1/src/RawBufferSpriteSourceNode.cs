/*
 * Wraps a RawBufferSpriteSource as a node. Each This call sets its raw buffer, particle count,
 * attribute switches and byte offsets, derives the per-particle stride from the enabled
 * attributes, and returns the one shared source. Dispose disposes it.
 */
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using System;
using System.Drawing.Design;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Core.Graphics;
using SharpDX;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using System.Drawing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RawBufferSpriteSourceNode : IDisposable
    {
        private RawBufferSpriteSource source;

        public RawBufferSpriteSourceNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice==null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            source = new RawBufferSpriteSource(graphicsDevice);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.rawbufferspritesource", "RawBufferSource", "Direct3D11", SubCategory = "Sprites",Author="daldetro",
            Help = "")]
        [Operator(false)]
        public ISpriteSource This(RawBufferReadView input,int particleCount,bool enableColor,bool enableNormal,bool enableSize, int colorOffset, int normalOffset,int sizeOffset)
        {
            source.Buffer = input;
            // The int inputs are cast to uint, so a negative value becomes a very large unsigned
            // number.
            source.Options.ParticleCount = (uint)particleCount;
            source.Options.EnableColor = enableColor;
            source.Options.EnableNormal = enableNormal;
            source.Options.EnableSize = enableSize;
            // Offsets are stored as given, whether or not the matching attribute is enabled.
            source.OffsetBuffer.colorStartOffset = (uint)colorOffset;
            source.OffsetBuffer.normalStartOffset = (uint)normalOffset;
            source.OffsetBuffer.sizeStartOffset = (uint)sizeOffset;
            // The stride is in bytes: 12 for the position, plus 16 for a colour, 12 for a normal
            // and 4 for a size when each is enabled. For example, colour and size on with normal
            // off gives 12 + 16 + 4 = 32.
            int particleStride = 12; //float3 position
            if (enableColor)
            {
                particleStride += 16;
            }
            if (enableNormal)
            {
                particleStride += 12;
            }
            if (enableSize)
            {
                particleStride += 4;
            }
            source.OffsetBuffer.particleStride =(uint) particleStride;
            return source;
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
