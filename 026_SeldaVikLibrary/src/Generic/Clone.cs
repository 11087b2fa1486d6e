/*
 * Stateful node that holds on to a struct value. It stores the input whenever doKeep is set, and
 * on the first call also when keepOnFirst is set, then returns what it holds.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
	public class Clone<TItem> where TItem: struct{
		private bool first = true;
		private TItem lastItem;

		[Metadata("flt.library.base.generics.clone", "Clone", "Generic",
			SubCategory = "Cloneable",
			Author = @"Seldavik",
			Help = "Keeps an item from it's last value")]
		[Slicewise(false), Operator(false)]
		public TItem Apply(TItem input, bool doKeep = true, bool keepOnFirst = true){
			// Parses as (first & keepOnFirst) | doKeep. A first call with doKeep false and
			// keepOnFirst true still stores the input, and later calls with doKeep false return
			// that value.
			if (first & keepOnFirst | doKeep){
                lastItem = input;
			}
            first = false;
            return lastItem;
		}
	}
}
