/*
 * Converts a packed YUV texture to RGBA in one GPU pass, in either 4:2:2 or 4:4:4 mode. Each
 * Prepare sizes the output and binds the input at pixel slot 0. The matching Apply sets that
 * mode's pipeline state and runs the effect holder with the binding table attached. Nothing
 * records which Prepare was called, so Prepare422 must be paired with Apply_422 and Prepare444
 * with Apply_444. The result is read through Result.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides YUV to RGBA converter.
    /// </summary>
    public class YUVToRGBAConverter: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private YUVToRGBAShaders shaders;

        private SinglePassEffectHolder effectHolder;
        private ResourceBindingTable resourceTable;


        #endregion Private Fields

        #region Public Constructors


        public Texture2dReadView Result
        {
            get { return effectHolder.ReadView; }
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="YUVToRGBAConverter"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public YUVToRGBAConverter(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new YUVToRGBAShaders(this.graphicsDevice));

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // The table holds a single shader resource slot; this effect binds no sampler or
            // constant buffer of its own.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .Build();
        }



        #endregion Public Constructors



        #region Public Methods




        /// <summary>
        /// In 4:2:2 mode each input texel covers two output pixels, so a 960x1080 input gives a
        /// 1920x1080 output.
        /// </summary>
        public void Prepare422(Texture2dReadView input)
        {
            // Size2 is a struct, so r is a copy and doubling its width leaves input.Size
            // unchanged.
            Size2 r = input.Size;
            r.Width *= 2;

            effectHolder.SetProperties(r, null);

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        public void Prepare444(Texture2dReadView input)
        {
            // In 4:4:4 mode the output keeps the input's size.
            effectHolder.SetProperties(input.Size, null);
            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }

        public void Apply_422(Direct3D11GraphicsContext graphicsContext)
        {
            // This is the only difference from Apply_444; the output size comes from whichever
            // Prepare ran last.
            PipelineState ps = shaders.GetPipelineState_422();

            graphicsContext.SetPipelineState(ps);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);

        }

        public void Apply_444(Direct3D11GraphicsContext graphicsContext)
        {
            // Uses the 4:4:4 state with whatever size and input the last Prepare set.
            PipelineState ps = shaders.GetPipelineState_444();

            graphicsContext.SetPipelineState(ps);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);

        }


        #endregion Public Methods

        public void Dispose()
        {
            effectHolder.Dispose();
            resourceTable.Dispose();
            // The shader collection is handed back to the factory it came from, not disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
