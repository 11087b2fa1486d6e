/*
 * Adjusts the input's hue, saturation, contrast and brightness in one full-screen pass. Process
 * copies the four properties into the effect first, then DrawFullScreen draws the input into a
 * target locked from the pool at the input's size and format. The caller must unlock that target.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class HSCBProperties
    {
        public HSCBProperties()
        {
            Hue = 0f;
            Saturation = 1f;
            Contrast = 1f;
            Brightness = 0f;
        }

        public float Hue { get; set; }

        public float Saturation { get; set; }

        public float Contrast { get; set; }

        public float Brightness { get; set; }
    }

    /// <summary>
    /// Hue, saturation, contrast and brightness of the input.
    /// </summary>
    public class HSCB : PostProcessorSimple<HSCBProperties>
    {
        /// <summary>
        /// Marks InputTexture as this processor's input, so the pipeline can assign it before
        /// Process runs.
        /// </summary>
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        /// <summary>
        /// Read once, in OnInitialize, to get the effect named HSCB in the post group.
        /// </summary>
        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "HSCB"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            // These variables must be set before DrawFullScreen, because its Bind applies the pass
            // there. Values set afterwards would not reach this draw.
            this.Shader.SetByName("Hue", Properties.Hue);
            this.Shader.SetByName("Saturation", Properties.Saturation);
            this.Shader.SetByName("Contrast", Properties.Contrast);
            this.Shader.SetByName("Brightness", Properties.Brightness);
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
