/*
 * Checks reflected shader library functions against a fixed signature and builds node metadata for
 * the ones that match, so they become function nodes whose code DirectionFunctionBuilder
 * generates.
 */
using SeldaVik.Core.DX11.Library;
using SharpDX;
using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Core.DX11
{
    public class DirectionFunctionSignature : IFunctionPredicator
    {
        /// <summary>
        /// Matches only a Vector3 return with exactly three input-only parameters (float3, float3,
        /// float); the count test comes first so &amp;&amp; stops before reading parameters that
        /// don't exist.
        /// </summary>
        public Predicate<FunctionReflection> Predicate => (f) =>
            ShaderLibraryHelper.GetReturnType(f) == typeof(Vector3) &&
            (f.Description.FunctionParameterCount == 3) &&
            ShaderLibraryHelper.DataType(f.GetFunctionParameter(0)) == "float3" &&
            ShaderLibraryHelper.IsInOnly(f.GetFunctionParameter(0)) &&
            ShaderLibraryHelper.DataType(f.GetFunctionParameter(1)) == "float3" &&
            ShaderLibraryHelper.IsInOnly(f.GetFunctionParameter(1)) &&
            ShaderLibraryHelper.DataType(f.GetFunctionParameter(2)) == "float" &&
            ShaderLibraryHelper.IsInOnly(f.GetFunctionParameter(2));

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata => (s, f) =>
            {
                LibraryItemMetadata metadata = new LibraryItemMetadata();
                // s goes straight after the prefix with no dot: s "Lib" and name "Wind" give
                // "flt.sg.directionfunctionLib.Wind".
                metadata.Initialize<LibraryFunctionNode<DirectionFunctionBuilder>>(
                               f.Description.Name,
                               "Direction",
                               "Function",
                               "flt.sg.directionfunction" + s + "." + f.Description.Name);

                return metadata;

            };
    }
}
