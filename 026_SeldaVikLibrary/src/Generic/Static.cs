/*
 * Copies its generic input to its out parameter unchanged, acting as a constant node.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
   [FunctionLibrary("Generics")]
public static class Static{
	[Metadata("flt.library.base.generics.static", "Constant", "Generic",
		Author = @"Seldavik",
		Help = "Performs a comparison between two elements")]
	[Slicewise(false), Operator(false)]
	public static void StaticValue<TItem>(TItem input, out TItem output){
        // For reference types only the reference is copied, so output and input point to the same
        // object.
        output = input;
	}
}
}
