/*
 * Library code builder that DistanceFunctionSignature pairs with distance function nodes; it
 * passes the optional handlers to LibraryCodeBuilder and overrides only UseCBuffer, returning
 * true.
 */
using SeldaVik.Core.Maths;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.Core.DX11.Library;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SeldaVik.Core.DX11
{
    public class DistanceFunctionBuilder : LibraryCodeBuilder
    {
        public DistanceFunctionBuilder(IEnumerable<IOptionalHandler> optionalhandlers) : base(optionalhandlers) { }

        protected override bool UseCBuffer
        {
            get { return true; }
        }
    }  
}
