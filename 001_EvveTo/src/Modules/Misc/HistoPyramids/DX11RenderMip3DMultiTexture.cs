/*
 * Allocates a chain of 3D render textures, one per level, each half the size of the previous in
 * every dimension, and exposes the full-size first level as this object's texture and shader view.
 * CountMipLevels decides how many levels the constructor builds, and Slices gives access to every
 * level. ReadDataDebug copies the first level into a temporary staging texture so its contents can
 * be read on the CPU.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using FeralTic.DX11;
using FeralTic.DX11.Resources;


namespace EvveTo.Modules.Misc.HistoPyramids
{
    public class DX11RenderMip3DMultiTexture : IDxTexture3D
    {
        DxDevice device;
        public DX11RenderTexture3D[] Slices { get; protected set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Depth { get; private set; }
        public Texture3D Texture { get; private set; }
        public ShaderResourceView ShaderView { get; private set; }
        public Format Format { get; private set; }

        /// <summary>
        /// Halves all three sizes until any one of them reaches 1, so the smallest dimension limits
        /// the count. For 32,32,32 the sizes run 32,16,8,4,2,1, which gives 6 levels. For 8,8,2 the
        /// next step is 4,4,1 and the loop stops at 2 levels.
        /// </summary>
        private int CountMipLevels(int w, int h, int d)
        {
            int levels = 1;
            while (w > 1 && h > 1 && d > 1)
            {
                w /= 2;
                h /= 2;
                d /= 2;
                levels++;
            }
            return levels;
        }

        /// <summary>
        /// Builds a texture with the same description but staging usage, CPU read and write access
        /// and no bind or option flags, so it can be mapped. The caller owns the result and
        /// disposes it.
        /// </summary>
        Texture3D AsStaging()
        {

            Texture3DDescription desc = Texture.Description;
            desc.CpuAccessFlags = CpuAccessFlags.Read | CpuAccessFlags.Write;
            desc.OptionFlags = ResourceOptionFlags.None;
            desc.Usage = ResourceUsage.Staging;
            desc.BindFlags = BindFlags.None;
            Texture3D stagingTexture = new Texture3D(device, desc);
            return stagingTexture;
        }

        public T[] ReadDataDebug<T>(RenderContext context) where T : struct
        {
            Texture3D texturestaging = this.AsStaging();
            context.Context.CopyResource(Texture, texturestaging);

            SharpDX.DataStream datastream;

         
            context.Context.MapSubresource(texturestaging, 0, SharpDX.Direct3D11.MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out datastream);
          
            // Reads Width times Height times Depth elements of T from subresource 0 of the copy,
            // which is the first level.
            T[] data = datastream.ReadRange<T>(this.Width * this.Height * this.Depth);
            context.Context.UnmapSubresource(texturestaging, 0);

            texturestaging.Dispose();
            return data;
        }


        public DX11RenderMip3DMultiTexture(DxDevice device, int w, int h, int d, Format format)
        {
            this.device = device;
            int levels = CountMipLevels(w, h, d);

            this.Width = w;
            this.Height = h;
            this.Depth = d;
            this.Format = format;
            Slices = new DX11RenderTexture3D[levels];
            // Uses the same integer halving as CountMipLevels, so level i has sizes w >> i, h >> i
            // and d >> i.
            for (int i = 0; i < levels; i++)
            {
                Slices[i] = new DX11RenderTexture3D(device, w, h, d, format);
                w /= 2;
                h /= 2;
                d /= 2;
            }

            this.Texture = Slices[0].Resource;
            this.ShaderView = Slices[0].ShaderView;

        }

        public void Dispose()
        {
            this.ShaderView.Dispose();
            this.Texture.Dispose();
            foreach (DX11RenderTexture3D slice in Slices)
            {
                slice.Dispose();
            }
        }

    }
}
