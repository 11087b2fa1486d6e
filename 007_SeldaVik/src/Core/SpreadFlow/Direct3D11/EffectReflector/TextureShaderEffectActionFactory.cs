/*
 * Scans a list of effect variables and builds binding actions for texture shaders. Only
 * shader-resource variables whose type name is exactly "Texture2D" and whose semantic is "INITIAL"
 * or "PREVIOUS" produce an action. When an action runs, it binds that texture from a
 * TextureShaderContext to the variable. Every other variable is skipped.
 */
using SeldaVik.SpreadFlow.Direct3D11;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.SpreadFlow.Direct3D11.EffectReflector;

public class TextureShaderEffectActionFactory
{

    /// <summary>
    /// Processes List of effect Variables for processing TextureShader
    /// </summary>
    /// <param name="variables"></param>
    /// <returns></returns>
    public static List<Action<TextureShaderContext>> Process(
        IReadOnlyList<EffectVariable> variables)
    {
        var result = new List<Action<TextureShaderContext>>();

        for (var i = 0; i < variables.Count; i++)
        {
            var variable = variables[i];

            // Variables that are not shader resources are dropped here, before the type name is
            // read.
            if (variable.AsShaderResource() != null)
            {
                // The type name must match exactly, so other resource types such as texture arrays
                // or buffers never get an action.
                if (variable.TypeInfo.Description.TypeName == "Texture2D")
                {
                    // The view is declared inside the loop body, so each lambda captures its own
                    // variable rather than a shared one.
                    var srvVar = variable.AsShaderResource();


                    // The semantic test is an ordinal string comparison, so "initial" in lower
                    // case is ignored.
                    if (variable.Description.Semantic == "INITIAL")
                    {
                        result.Add((TextureShaderContext tc) =>
                        {
                            // If the context has no initial texture, a null view is bound to the
                            // slot.
                            srvVar.SetResource(tc.InitialTexture?.ShaderView);
                        });
                    }

                    // This check is independent of the INITIAL check, and a variable matching
                    // neither semantic adds nothing to the result.
                    if (variable.Description.Semantic == "PREVIOUS")
                    {
                        result.Add((TextureShaderContext tc) =>
                        {
                            // Bind to Read Input
                            srvVar.SetResource(tc.PreviousTexture?.ShaderView);
                        });
                    }
                }
            }
        }

        return result;
    }
}
