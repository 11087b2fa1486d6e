/*
 * Reads the settings of one volume compute pass from annotations on an effect pass: mips, output
 * format, scale, sizing from the input, and repeat counts. Missing annotations leave false, zero,
 * null or Format.Unknown, and VolumeShaderRenderer reads these fields when it plans each dispatch.
 */
using SeldaVik.Graphics.Direct3D11.Effects;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using EffectPass = SeldaVik.Graphics.Direct3D11.Effects.EffectPass;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders
{
    public sealed class VolumeShaderPassInfo
    {
        public readonly EffectPass effectPass;
        public readonly bool ApplyMips;
        public readonly Format TextureFormat;
        public readonly Vector3? TextureScale;
        public readonly int RepeatCount;
        public readonly int RepeatNext;
        public bool SizeAsInitial;
        public VolumeShaderPassInfo(EffectPass effectPass)
        {
            this.effectPass = effectPass;
            

            this.effectPass.TryGetBoolAnnotationByName("mips", ref ApplyMips);
            string textureFormat = "";
            if (this.effectPass.TryGetStringAnnotationByName("format", ref textureFormat))
            {
                // The parse ignores case; an unrecognized name becomes Format.Unknown, which the
                // renderer treats as "use the previous texture's format".
                if (!Enum.TryParse<SharpDX.DXGI.Format>(textureFormat, true, out TextureFormat))
                {
                    TextureFormat = Format.Unknown;
                }
            }
            else
            {
                TextureFormat = Format.Unknown;
            }
            Vector3 textureScale = Vector3.Zero;
            // The renderer divides the previous size by this scale, so (2,2,2) halves each side;
            // it stays null when the annotation is absent.
            if (this.effectPass.TryGetVector3AnnotationByName("scale", ref textureScale))
            {
                TextureScale = textureScale;
            }
            this.effectPass.TryGetBoolAnnotationByName("initial", ref SizeAsInitial);
            // The renderer treats a RepeatCount of 0 or 1 alike, as a single run.
            this.effectPass.TryGetIntAnnotationByName("repeat", ref RepeatCount);

            this.effectPass.TryGetIntAnnotationByName("repeatnext", ref RepeatNext);
        }

        
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            effectPass.Apply(graphicsContext);
        }

    }
}
