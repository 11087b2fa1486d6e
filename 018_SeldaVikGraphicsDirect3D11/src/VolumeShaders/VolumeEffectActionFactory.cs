/*
 * Builds, once per effect, a list of callbacks that copy volume-shader context state into effect
 * variables. Every effect variable is checked, and a closure is kept only for float3 variables
 * with TARGETSIZE or INVTARGETSIZE semantics and Texture3D variables with INITIAL, PREVIOUS or
 * PASSRESULTn semantics. Each closure reads the VolumeShaderContext it is invoked with, so one
 * list serves every pass.
 */
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Collections.Generic;
using SVector4 = SharpDX.Vector4;
using EffectVariable = SeldaVik.Graphics.Direct3D11.Effects.EffectVariable;

namespace SeldaVik.Graphics.Direct3D11.VolumeShaders;

public static class VolumeEffectActionFactory
{
    public static List<Action<VolumeShaderContext>> ProcessTextureShadersActions(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, EffectInstance effect)
    {
        var actions = new List<Action<VolumeShaderContext>>();

        for (int i = 0; i < effect.VariableCount; i++)
        {
            var effectVar = effect.GetVariableByIndex(i);
            var action = TryGetTextureShaderContextActions(effectVar);
            if (action != null)
            {
                actions.Add(action);
            }
        }
        return actions;
    }

    static Action<VolumeShaderContext> TryGetTextureShaderContextActions(EffectVariable effectVar)
    {
        // Type names and semantics are compared case-sensitively; a variable that matches no case
        // gets no action.
        if (effectVar.TypeName == "float3")
        {
            switch (effectVar.Semantic)
            {
                case "TARGETSIZE":
                    return ctx => effectVar.TrySetVector3(new Vector3(ctx.OutputSize.X, ctx.OutputSize.Y, ctx.OutputSize.Z));
                case "INVTARGETSIZE":
                    // An output of 32×16×8 gives (0.03125, 0.0625, 0.125); a zero side gives
                    // infinity, because this is float division.
                    return ctx => effectVar.TrySetVector3(new Vector3(1f/ctx.OutputSize.X, 1f/ctx.OutputSize.Y, 1f/ctx.OutputSize.Z));

            }
        }
        if (effectVar.TypeName == "Texture3D")
        {
            switch (effectVar.Semantic)
            {
                case "INITIAL":
                    return ctx => effectVar.TrySetShaderResource(ctx.InitialTexture != null ? ctx.InitialTexture.View.NativePointer : IntPtr.Zero);
                case "PREVIOUS":
                    // PREVIOUS is bound to PreviousTexture, the result of the preceding pass.
                    return ctx => effectVar.TrySetShaderResource(ctx.PreviousTexture != null ? ctx.PreviousTexture.View.NativePointer : IntPtr.Zero);
                default:
                    // The digits after PASSRESULT pick the result index, so PASSRESULT2 binds the
                    // third recorded pass output. A bare PASSRESULT or a non-numeric suffix fails
                    // parsing, and the variable is skipped.
                    if (effectVar.Semantic != null && effectVar.Semantic.StartsWith("PASSRESULT"))
                    {
                        if (int.TryParse(effectVar.Semantic.Replace("PASSRESULT", ""), out int idx))
                        {
                            return ctx =>
                            {
                                // The index is looked up when the action runs, so a result that is
                                // not yet recorded binds a null pointer instead.
                                var passResult = ctx.GetPassResult(idx);
                                effectVar.TrySetShaderResource(passResult != null ? passResult.NativePointer : IntPtr.Zero);
                            };
                        }
                    }
                    break;
            }
        }
        return null;
    }
}
