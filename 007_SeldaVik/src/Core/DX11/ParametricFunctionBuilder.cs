/*
 * Library code builder for parametric functions, whose inputs come from the variables of the
 * function's first constant buffer rather than from its parameters.
 */
using System.Collections.Generic;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.API.DX11;

using SharpDX;
using SharpDX.D3DCompiler;

using SeldaVik.Core.DX11.Library;

namespace SeldaVik.Core.DX11
{
    public class ParametricFunctionBuilder : LibraryCodeBuilder 
    {
        public ParametricFunctionBuilder(IEnumerable<IOptionalHandler> optionalhandlers) : base(optionalhandlers)
        {
        }

        protected override bool UseCBuffer => true;
    }
}
