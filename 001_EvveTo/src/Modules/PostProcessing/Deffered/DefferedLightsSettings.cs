/*
 * Holds the settings for the deferred lighting pass: the BRDF, the shadow mode, bias, strength and
 * width, the shadow map size, and whether lights are stored in a constant buffer. The constructor
 * fills in defaults, and each Name attribute gives the label shown for its property.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Attributes;
using EvveTo.PostProcessing.Lights;

namespace EvveTo.Modules.PostProcessing.Deffered
{
    public class DefferedLightsSettings
    {
        /// <summary>
        /// Defaults are the Phong BRDF, basic shadows, bias 0.001, strength and width 1, a 1024 by
        /// 1024 shadow map, and CBuffer storage off.
        /// </summary>
        public DefferedLightsSettings()
        {
            this.BRDF = EvveTo.PostProcessing.Lights.eBDRF.phong;
            this.ShadowBias = 0.001f;
            this.ShadowSizeX = this.ShadowSizeY = 1024;
            this.ShadowMode = eShadowMode.Basic;
            this.ShadowStrength = 1;
            this.ShadowWidth = 1;
            CBuffer = false;

        }
        public EvveTo.PostProcessing.Lights.eBDRF BRDF { get; set; }
        [Name("Shadow Mode")]
        public EvveTo.PostProcessing.Lights.eShadowMode ShadowMode { get; set; }
        [Name("Shadow Bias")]
        public float ShadowBias { get; set; }
        [Name("Shadow Strength")]
        public float ShadowStrength { get; set; }
        [Name("Shadow Width")]
        public float ShadowWidth { get; set; }
        [Name("ShadowMap X")]
        public int ShadowSizeX { get; set; }
        [Name("ShadowMap Y")]
        public int ShadowSizeY { get; set; }
        [Name("CBuffer Storage")]
        public bool CBuffer { get; set; }
    }
}
