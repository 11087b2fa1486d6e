/*
 * Recognizes bender functions in a shader library and describes the node made for each. The
 * predicate accepts a function whose return type maps to Vector3 and that takes exactly one float3
 * parameter. The metadata files the node under Benders/Function with the system name
 * "flt.sg.bendfunction" + library + "." + function name, so library lib and function Twist give
 * "flt.sg.bendfunctionlib.Twist".
 */
using System;

using SeldaVik.API;
using SeldaVik.Core.DX11.Library;

using SeldaVik.API.DX11;
using SeldaVik.API.Graph;

using FeralTic.DX11.Geometry;

using SharpDX;
using Newtonsoft.Json;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11
{
    public class BenderPositionFunctionSignature : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                return (f) => ShaderLibraryHelper.GetReturnType(f) == typeof(Vector3) && f.Description.FunctionParameterCount == 1 && ShaderLibraryHelper.DataType (f.GetFunctionParameter (0)) == "float3";
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var md = new LibraryItemMetadata();
                    md.Initialize<LibraryFunctionNode<BenderFunctionBuilder>>(f.Description.Name, "Benders", "Function", "flt.sg.bendfunction" + s + "." + f.Description.Name);
                    return md;
                };
            }
        }
    }
}
