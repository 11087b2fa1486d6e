/*
 * Sets up the library code builder for vertex material nodes by passing the optional handlers to
 * the base and turning UseCBuffer on.
 */
using SeldaVik.Core.DX11.Library;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11
{
    public class VertexMaterialBuilder : LibraryCodeBuilder
    {
        public VertexMaterialBuilder(IEnumerable<IOptionalHandler> optionalhandlers) : base(optionalhandlers)
        {
        }

        protected override bool UseCBuffer => true;
    }
}
