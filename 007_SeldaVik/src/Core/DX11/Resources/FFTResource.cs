/*
 * Mirrors the float array of an FFTState into a dynamic single-channel 32-bit float 1D texture,
 * uploading the whole array on every Update. The texture is created lazily at the array's length
 * and released when the new state is null, has no data, or has a different length, so the next
 * upload recreates it at the new size. Width reads the length from the last stored state.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.States;
using System;

namespace SeldaVik.Core.DX11.Resources
{
    public class FFTResource : IDisposable
    {
        
        private FFTState state;

        public FFTResource()
        {
        }

        public DX11Texture1D FFTTexture { get; private set; }
        public int Width
        {
            get
            {
                return state.Data.Length;
            }
        }
        public void Update(RenderContext context, FFTState newstate)
        {
            // A null state releases the texture but leaves the previously stored state in place.
            if (newstate == null)
            {
                if (state != null)
                {
                    Dispose();
                }
            }
            else
            {
                if (state != null && state.Data != null)
                {
                    // A length change, say 512 to 1024, drops the texture so the creation step
                    // below rebuilds it with 1024 elements; an equal length keeps the existing
                    // texture.
                    if (newstate.Data == null || state.Data.Length != newstate.Data.Length)
                    {
                        Dispose();
                    }
                }

                state = newstate;

                // Checked again because the new state may carry null data, in which case nothing
                // is created or written.
                if (state != null && state.Data != null)
                {
                    if (FFTTexture == null)
                    {
                        FFTTexture = DX11Texture1D.CreateDynamic(context.Device, state.Data.Length, SharpDX.DXGI.Format.R32_Float);
                    }
                    // The full array is written every call, whether or not the texture was just
                    // created.
                    FFTTexture.WriteData(context, state.Data);
                }
            }
        }
        public void Dispose()
        {
            if (FFTTexture != null)
            {
                FFTTexture.Dispose();
                FFTTexture = null;
            }
        }
    }
}
