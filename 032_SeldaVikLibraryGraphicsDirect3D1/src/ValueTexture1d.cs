/*
 * Turns a spread of floats into an immutable 1D texture with one 32-bit float texel per slice;
 * five values give a texture five texels wide. Each call frees the previous texture first, so an
 * instance holds at most one texture, and an empty spread returns null.
 */
using System;

using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;

using SeldaVik.Runtime.Attributes;

using SeldaVik.Graphics.Direct3D11;

using SharpDX.DXGI;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ValueTexture1d: IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private Texture1dReadView readView;

        public ValueTexture1d(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
        }

        [Metadata("flt.library.graphics.direct3d11.textures.value1d", "ValueTexture1D", "Direct3D11", SubCategory = "", Help = "")]
        [Operator(false)]
        [FlowControl("Apply", true)]
        public Texture1dReadView Create(Spread<float> data)
        {
	        Dispose();
	        if (data.SliceCount > 0)
	        {
		        // The stream wraps the spread's buffer only for the upload and is disposed once
		        // the texture exists.
		        using(var dataStream = SharpDX.DataStream
			        .Create(data.Buffer, true, true))
		        {
			        readView = graphicsDevice.ResourceFactory.CreateImmutableTexture1d(
				        data.SliceCount,
				        Format.R32_Float,
				        dataStream
			        );
		        }
	        }
	        return readView;
        }

        public void Dispose()
        {
	        if(readView != null)
	        {
		        readView.Dispose();
		        readView = null;
	        }
        }
    }
}
