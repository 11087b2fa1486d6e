/*
 * Colorizes a 2D input using a single Color4 through a compositing effect holder that handles
 * masking and the dry/wet mix. The constructor gets the shader collection and builds a holder
 * whose table has a point-clamp sampler at pixel slot 0 and a default buffer the size of a Color4.
 * Apply picks the normal and masked pipeline states from the same two flags, uploads the color,
 * sets dry/wet and the input, and runs the holder. It returns the holder's read view.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides Colorize alpha effect.
    /// </summary>
    public class ColorizeAlphaEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private ColorizeAlphaShaders shaders;
        private CompositingEffectHolder effectHolder;


        #endregion Private Fields

        #region Public Constructors



        /// <summary>
        /// Initializes a new instance of the <see cref="ColorizeAlphaEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The graphics device.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public ColorizeAlphaEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;


            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                                                                    () => new ColorizeAlphaShaders(this.graphicsDevice));


            // The sampler is static point-clamp, so texels are read without filtering.
            var rtable = new ResourceBindingTableBuilder()
                                                    .AddStaticSamplerPreset(graphicsDevice, SamplerStatePreset.PointClamp, 0, ResourceBindingStageFlags.Pixel);

            // Marshal.SizeOf of Color4 gives the buffer size: four floats, which matches the color
            // written in Apply.
            effectHolder = new CompositingEffectHolder(this.graphicsDevice, rtable, "Colorize Alpha", Marshal.SizeOf<Color4>());
        }



        #endregion Public Constructors



        #region Public Methods

        /// <summary>
        /// Applies the colorize alpha effect.
        /// </summary>
        public Texture2dReadView Apply(Texture2dReadView input, EffectUnitMaskProperties maskProperties, Color4 color, 
            bool presetToGray, bool setLuminanceAsAlpha, float dryWet)
        {
            // A null input returns null before any holder state is changed.
            if (input == null)
            {
                return null;
            }

            //pipeline state
            var ps = shaders.GetPipelineState(presetToGray, setLuminanceAsAlpha);

            // presetToGray and setLuminanceAsAlpha together pick one of the collection's states.
            effectHolder.SetPipelineState(ps);

            //properties
            effectHolder.SetMaskProperties(maskProperties, shaders.GetPipelineStateMask(presetToGray, setLuminanceAsAlpha));

            // Only the color goes into the buffer; the two flags act through the choice of shader,
            // not as buffer data.
            effectHolder.WriteDefaultBufferData(ref color);
            effectHolder.SetDryWet(dryWet);

            effectHolder.SetProperties(input, null, null);

            effectHolder.Apply(input);

            // The view belongs to the effect holder and is released by Dispose.
            return effectHolder.ReadView;
        }
        #endregion Public Methods

        public void Dispose()
        {
            effectHolder.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
