/*
 * Recognizes reflected shader functions that can serve as distance functions and describes how to
 * register them in the library. Predicate accepts a function that returns float and takes exactly
 * one float3 parameter. PredicateMetadata then builds a metadata entry that binds the function to
 * a LibraryFunctionNode driven by DistanceFunctionBuilder.
 */
using SeldaVik.Core.DX11.Library;
using SharpDX.D3DCompiler;
using System;

namespace SeldaVik.Core.DX11
{
    public class DistanceFunctionSignature : IFunctionPredicator
    {
        private static Predicate<FunctionReflection> _predicate = null;

        private static Func<string, FunctionReflection, LibraryItemMetadata> _func = null;

        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                return (f) => ShaderLibraryHelper.GetReturnType(f) == typeof(float) && f.Description.FunctionParameterCount == 1
                    && ShaderLibraryHelper.DataType(f.GetFunctionParameter(0))== "float3";
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    LibraryItemMetadata meta = new LibraryItemMetadata();
                    // The key is the fixed prefix with s appended directly, with no separator,
                    // then a dot and the function name.
                    meta.Initialize<LibraryFunctionNode<DistanceFunctionBuilder>>(f.Description.Name, "Distance", "Function", "flt.sg.distfunction"+s + "." + f.Description.Name);
                    return meta;
                };

            }
        }
    }
}
