/*
 * Library code builder whose only change from LibraryCodeBuilder is that UseCBuffer returns true;
 * the constructor hands the optional handlers to the base.
 */
using SeldaVik.Core.DX11.Library;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11
{
    public class DirectionFunctionBuilder : LibraryCodeBuilder
    {
        public DirectionFunctionBuilder(IEnumerable<IOptionalHandler> optionalhandlers) : base(optionalhandlers) { }

        protected override bool UseCBuffer
        {
            get { return true; }
        }

    }
}
