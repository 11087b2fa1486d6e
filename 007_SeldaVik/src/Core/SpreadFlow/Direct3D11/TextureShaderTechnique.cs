/*
 * Wraps an effect technique as an array of passes whose annotations are read once. Each pass reads
 * an optional boolean "mips" annotation and an optional string "format" annotation. The format is
 * parsed case-insensitively into a DXGI Format. A missing or unparsable format becomes Unknown,
 * which the renderer treats as "inherit the previous texture's format". Apply forwards straight to
 * the effect pass.
 */
using System;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Core.SpreadFlow.Direct3D11;

public sealed class TextureShaderTechnique
{

    private TextureShaderPass[] passes;

    public TextureShaderTechnique(EffectTechnique technique)
    {
        if (technique==null)
        { 
            throw new ArgumentNullException(nameof(technique));
        }

        // The array length equals the technique's pass count, so a technique with no passes gives
        // an empty array, which the renderer skips.
        passes = new TextureShaderPass[technique.Description.PassCount];

        for (int i = 0; i < technique.Description.PassCount; i++)
        {
            passes[i] = new TextureShaderPass(technique.GetPassByIndex(i));
        }
    }

    public TextureShaderPass[] Passes => passes;

}

public sealed class TextureShaderPass
{
    public readonly EffectPass effectPass;
    public readonly bool ApplyMips;
    public readonly Format TextureFormat;

    public TextureShaderPass(EffectPass effectPass) {
        if (effectPass == null) {
            throw new ArgumentNullException(nameof(effectPass));
        }
        this.effectPass = effectPass;

        // Without a usable "mips" annotation, ApplyMips keeps its default of false.
        var mipsAnnot = effectPass.GetAnnotationByName("mips");
        if (mipsAnnot != null && mipsAnnot.AsScalar() != null)
        {
            ApplyMips = mipsAnnot.AsScalar().GetBool();
        }

        var formatAnnot = effectPass.GetAnnotationByName("format");
        if (formatAnnot != null && formatAnnot.AsString() != null)
        {
            // The parse ignores case, so "r8g8b8a8_unorm" gives Format.R8G8B8A8_UNorm. A failed
            // parse gives Unknown.
            if (!Enum.TryParse(formatAnnot.AsString().GetString(),true,out TextureFormat))
            {
                TextureFormat = Format.Unknown;
            }
        }
        else
        {
            // Unknown makes the renderer take this pass's format from the texture it reads as
            // PREVIOUS.
            TextureFormat = Format.Unknown;
        }
    }

    public void Apply(FeralTic.DX11.RenderContext renderContext)
    {
        effectPass.Apply(renderContext);
    }
}
