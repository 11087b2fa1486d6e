/*
 * Recognizes parametric surface functions in a shader library and describes the node made for
 * each. The predicate accepts only a function that returns void and takes exactly three
 * parameters: an in-only float2, followed by two out-only float3 values. The metadata files the
 * node under Function/Parametric with the system name "flt.sg.uvpred" + library + "." + function
 * name, so library lib and function Sphere give "flt.sg.uvpredlib.Sphere".
 */
using System;

using SeldaVik.API;
using SeldaVik.Core.DX11.Library;

using SeldaVik.API.DX11;
using SeldaVik.API.Graph;

using SharpDX;
using Newtonsoft.Json;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11
{
    public class ParametricPredicateSignature : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                return (f) => ShaderLibraryHelper.GetReturnType(f) == typeof(void) && f.Description.FunctionParameterCount == 3 &&
                    (ShaderLibraryHelper.DataType(f.GetFunctionParameter(0)) == "float2" && ShaderLibraryHelper.IsInOnly(f.GetFunctionParameter(0))) &&
                    (ShaderLibraryHelper.DataType(f.GetFunctionParameter(1)) == "float3" && ShaderLibraryHelper.IsOutOnly(f.GetFunctionParameter(1))) &&
                    (ShaderLibraryHelper.DataType(f.GetFunctionParameter(2)) == "float3" && ShaderLibraryHelper.IsOutOnly(f.GetFunctionParameter(2)));
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var md = new LibraryItemMetadata();
                    md.Initialize<LibraryFunctionNode<ParametricFunctionBuilder>>(f.Description.Name, "Function", "Parametric", "flt.sg.uvpred" + s + "." + f.Description.Name);

                    return md;
                };
            }
        }
    }
}
