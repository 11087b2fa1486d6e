/*
 * Recognizes triangle point functions: any function whose return type maps to Vector3 and whose
 * name starts with TriPoint::, whatever its parameters. The display name drops that prefix but the
 * system name keeps it, so TriPoint::Center in library lib shows as Center with the system name
 * "flt.sg.tripointlib.TriPoint::Center".
 */
using System;

using SeldaVik.API;

using SeldaVik.API.Graph;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Library;

using SharpDX;
using Newtonsoft.Json;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11
{
    public class TrianglePointSignature : IFunctionPredicator
    {
        public Predicate<FunctionReflection> Predicate
        {
            get
            {
                return (f) => 
                ShaderLibraryHelper.GetReturnType(f) == typeof(Vector3) &&
                f.Description.Name.StartsWith("TriPoint::");
            }
        }

        public Func<string, FunctionReflection, LibraryItemMetadata> PredicateMetadata
        {
            get
            {
                return (s, f) =>
                {
                    var md = new LibraryItemMetadata();
                    md.Initialize<LibraryFunctionNode<TrianglePointBuilder>>(f.Description.Name.Replace("TriPoint::", ""), "Point", "Triangle", "flt.sg.tripoint" + s + "." + f.Description.Name);
                    return md;
                };
            }
        }
    }
}
