/*
 * Scatter copies its properties into the "post/Scatter" effect and draws one full-screen pass over
 * InputTexture through DrawFullScreen. The effect is fetched when Initialize runs, so Initialize
 * must come before Process. Each Process call locks a new pooled target of the input's size and
 * format, and the caller must unlock it. ScatterProperties holds the tunable values with their
 * defaults.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.Attributes;
using SharpDX;

namespace EvveTo.PostProcessing
{
    public class ScatterProperties
    {
        public ScatterProperties()
        {
            LightPosition = new Vector2(0.5f, 0.5f);
            Density = 0.9f;
            Decay = 0.95f;
            Weight = 0.5f;
            Exposure = 0.3f;
            Samples = 64;
        }

        [Name("Light Position")]
        public Vector2 LightPosition { get; set; }

        public float Density { get; set; }

        public float Decay { get; set; }

        public float Weight { get; set; }

        public float Exposure { get; set; }

        public int Samples { get; set; }
    }

    /// <summary>
    /// Light scattering (god rays): the input is sampled along the ray towards the light position on screen and summed with decay.
    /// </summary>
    public class Scatter : PostProcessorSimple<ScatterProperties>
    {
        [TextureImport(TextureImportAttribute.Usage.Input)]
        public IDxTexture2D InputTexture { protected get; set; }

        protected override ShaderElement ShaderPath
        {
            get { return new ShaderElement("post", "Scatter"); }
        }

        protected override void OnLoad()
        {
        }

        /// <summary>
        /// InputTexture must be set first: the target takes its size and format.
        /// </summary>
        public override DX11RenderTarget2D Process(RenderContext context)
        {
            // InvTargetSize is the size of one texel in texture units: a 1920 by 1080 input gives
            // about (0.00052, 0.00093).
            this.Shader.SetByName("InvTargetSize", new Vector2(1f / InputTexture.Width, 1f / InputTexture.Height));
            this.Shader.SetByName("LightPosition", Properties.LightPosition);
            this.Shader.SetByName("Density", Properties.Density);
            this.Shader.SetByName("Decay", Properties.Decay);
            this.Shader.SetByName("Weight", Properties.Weight);
            this.Shader.SetByName("Exposure", Properties.Exposure);
            this.Shader.SetByName("Samples", Properties.Samples);
            // The returned target comes from the pool and stays locked until the caller unlocks
            // it.
            return this.DrawFullScreen(context, InputTexture);
        }
    }
}
