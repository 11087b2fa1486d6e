using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    /// <summary>
    /// Per-layer blend settings that MultiLayerMixer reads for every layer after the first, and for
    /// the first only for TexTransform and Sampler.
    /// </summary>
    public class BlendUnitProperties
    {
        /// <summary> 블렌드 유닛 선호에 사용되는 Blend Mode입니다. </summary>
        public ColorBlendMode BlendMode { get; set; }
        /// <summary> 블렌드 시, 어느 알파 채널을 불러올 지 결정합니다. </summary>
        public AlphaFetchMode AlphaChannel { get; set; }
        /// <summary> 블렌딩에서 사용할 텍스쳐의 Sampler </summary>
        public SharpDX.Direct3D11.SamplerState Sampler { get; set; }
        /// <summary> 텍스쳐 샘플링 시, 텍스쳐에 대해 적용할 Transform입니다. </summary>
        public Matrix TexTransform { get; set; }
        public string Name { get; set; }
        /// <summary> Opacity에 대한 설정을 담당합니다. </summary>
        public float Opacity { get; set; }
        /// <summary>
        /// Enabled is set but never read by MultiLayerMixer, and a disabled layer still blends.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary> 텍스쳐 룩업을 사용하는지에 대한 여부입니다. </summary>
        public bool EnableLookupTexture { get; set; }
        /// <summary> Additional Mask를 사용하는지 여부입니다. </summary>
        public bool EnableAlphaMask { get; set; }
        /// <summary> Additional Mask를 재쳐서 사용합니다. </summary>
        public bool InvertAlphaMask { get; set; }
        /// <summary>
        /// When false, the mixer takes the viewport from the frame buffer for each layer.
        /// </summary>
        public bool UseCustomViewport { get; set; }
        public SharpDX.ViewportF Viewport { get; set; }

        public BlendUnitProperties()
        {
            BlendMode = ColorBlendMode.Normal;
            AlphaChannel = AlphaFetchMode.Static;
            Name = "Blend";
            Opacity = 0.0f;
            TexTransform = Matrix.Identity;
            Enabled = true;
            EnableLookupTexture = false;
            UseCustomViewport = false;
            InvertAlphaMask = false;
        }
    }
}
