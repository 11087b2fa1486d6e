/*
 * Recognizes reflected shader functions that can serve as force fields and describes how to
 * register them in the library. Predicate accepts a function whose return type maps to Vector3 and
 * whose two parameters are both float3. PredicateMetadata builds a metadata entry under the
 * ForceField category that binds the function to a LibraryFunctionNode driven by
 * ForceFieldFunctionBuilder.
 */
using SeldaVik.Core.DX11.Library;
using SharpDX.D3DCompiler;
using System;
using SharpDX;

namespace SeldaVik.Core.DX11
{
    public class ForeFieldFunctionSignature : IFunctionPredicator
    {
        private static Predicate<FunctionReflection> _predicate = null;

        private static Func<string, FunctionReflection, LibraryItemMetadata> _func = null;

        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                return (f) => ShaderLibraryHelper.GetReturnType(f) == typeof(Vector3) && f.Description.FunctionParameterCount == 2
                    && ShaderLibraryHelper.DataType(f.GetFunctionParameter(0)) == "float3"
                    && ShaderLibraryHelper.DataType(f.GetFunctionParameter(1)) == "float3";
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    LibraryItemMetadata meta = new LibraryItemMetadata();
                    // As with the distance key, s is appended directly to the prefix, and a dot
                    // separates it from the function name.
                    meta.Initialize<LibraryFunctionNode<ForceFieldFunctionBuilder>>(f.Description.Name, "ForceField", "Function", "flt.sg.forcefunction" + s + "." + f.Description.Name);
                    return meta;
                };

            }
        }
    }
}
