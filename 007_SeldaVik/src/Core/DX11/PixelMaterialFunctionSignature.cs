/*
 * Checks reflected shader library functions against a fixed signature and builds metadata for the
 * matches, listed under "PixelMat", as function nodes whose code PixelMaterialBuilder generates.
 */
using SeldaVik.Core.DX11.Library;
using SharpDX;
using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Core.DX11
{
    public class PixelMaterialFunctionSignature : IFunctionPredicator
    {
        /// <summary>
        /// Matches only a void function with exactly four parameters: an input-only float3, then a
        /// float3 and two floats that are all in/out, so results come back through those
        /// parameters; the count test runs first so &amp;&amp; skips parameter reads past the end.
        /// </summary>
        public Predicate<FunctionReflection> Predicate => (f) =>
            ShaderLibraryHelper.GetReturnType(f) == typeof(void) &&
            (f.Description.FunctionParameterCount == 4) &&

            ShaderLibraryHelper.DataType(f.GetFunctionParameter(0)) == "float3" &&
            ShaderLibraryHelper.IsInOnly(f.GetFunctionParameter(0)) &&

            ShaderLibraryHelper.DataType(f.GetFunctionParameter(1)) == "float3" &&
            ShaderLibraryHelper.IsInOut(f.GetFunctionParameter(1)) &&

            ShaderLibraryHelper.DataType(f.GetFunctionParameter(2)) == "float" &&
            ShaderLibraryHelper.IsInOut(f.GetFunctionParameter(2))&&
            ShaderLibraryHelper.DataType(f.GetFunctionParameter(3)) == "float" &&
            ShaderLibraryHelper.IsInOut(f.GetFunctionParameter(3));

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata => (s, f) =>
        {
            LibraryItemMetadata metadata = new LibraryItemMetadata();
            // s is appended with no separator: s "Lib" and name "Wet" yield
            // "flt.sg.pixelmatfunctionLib.Wet".
            metadata.Initialize<LibraryFunctionNode<PixelMaterialBuilder>>(
                           f.Description.Name,
                           "PixelMat",
                           "Function",
                           "flt.sg.pixelmatfunction" + s + "." + f.Description.Name);

            return metadata;

        };
    }
}
