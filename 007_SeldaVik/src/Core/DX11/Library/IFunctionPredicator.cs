/*
 * Supplies a filter over reflected shader functions and a function that builds library item
 * metadata from a string and a function.
 */
using System;
using SharpDX.D3DCompiler;
using SeldaVik.API;

namespace SeldaVik.Core.DX11.Library
{
    public interface IFunctionPredicator
    {
        Predicate<FunctionReflection> Predicate { get; }

        Func<String, FunctionReflection, LibraryItemMetadata> PredicateMetadata { get; }
    }
}
