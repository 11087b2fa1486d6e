/*
 * Reads the per-pass settings of a 2D texture shader pass from annotations on an effect pass, and
 * keeps that pass so it can be applied later. Each annotation is optional; when one is missing,
 * its field keeps its default of false, zero, null or Format.Unknown.
 */
using SeldaVik.Graphics.Direct3D11.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using EffectPass = SeldaVik.Graphics.Direct3D11.Effects.EffectPass;

namespace SeldaVik.Graphics.Direct3D11.TextureShaders
{
    public sealed class TextureShaderPassInfo
    {
        public readonly EffectPass effectPass;
        public readonly bool ApplyMips;
        public readonly Format TextureFormat;
        public readonly Vector2? TextureScale;
        public readonly int RepeatCount;
        public readonly int RepeatNext;
        public bool SizeAsInitial;

        /// <summary>
        /// Thread group size from the tx and ty annotations; each side stays 0 when its annotation
        /// is missing.
        /// </summary>
        public Size2 groupSize;

        public bool IsCompute;
        public TextureShaderPassInfo(EffectPass effectPass)
        {
            this.effectPass = effectPass;

            if (this.effectPass.IsCompute)
            {
                IsCompute = true;
            }

            ApplyMips = false;
            this.effectPass.TryGetBoolAnnotationByName("mips", ref ApplyMips);
            string textureFormat = "";
            // The name is parsed ignoring case, so "r16g16b16a16_float" matches; a name that
            // matches no DXGI format gives Format.Unknown, the same as having no annotation.
            if (this.effectPass.TryGetStringAnnotationByName("format", ref textureFormat))
            {
                if (!Enum.TryParse<SharpDX.DXGI.Format>(textureFormat, true, out TextureFormat))
                {
                    TextureFormat = Format.Unknown;
                }
            }
            else
            {
                TextureFormat = Format.Unknown;
            }
            Vector2 textureScale = Vector2.Zero;
            // TextureScale stays null unless a scale annotation exists, so "no scale" can be told
            // apart from a scale of zero.
            if (this.effectPass.TryGetVector2AnnotationByName("scale", ref textureScale))
            {
                TextureScale = textureScale;
            }
            this.effectPass.TryGetBoolAnnotationByName("initial", ref SizeAsInitial);
            this.effectPass.TryGetIntAnnotationByName("repeat", ref RepeatCount);
            

            this.effectPass.TryGetIntAnnotationByName("repeatnext", ref RepeatNext);
            this.effectPass.TryGetIntAnnotationByName("tx", ref groupSize.Width);
            this.effectPass.TryGetIntAnnotationByName("ty", ref groupSize.Height);
        }

        
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            effectPass.Apply(graphicsContext);
        }

    }
}
