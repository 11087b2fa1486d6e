/*
 * Works the same way as Clone: for structs, it stores the input when doKeep is true, or on the
 * first call when keepOnFirst is true, and otherwise returns the stored value.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
	public class Keep<TItem> where TItem: struct{
		private bool first = true;
		private TItem lastItem;

		[Metadata("flt.library.base.generics.keep", "Keep", "Generic",
			SubCategory = "Cloneable",
			Author = @"Seldavik",
			Help = @"Keeps an item from it's last value (structs only)")]
		[Slicewise(false), Operator(false)]
		public TItem Apply(TItem input, bool doKeep = true, bool keepOnFirst = true){
			// & binds tighter than |, so doKeep alone is enough to store. With both flags false,
			// the first call returns default(TItem).
			if (first & keepOnFirst | doKeep){
				lastItem = input;
			}
            first = false;
            return lastItem;
		}
	}
}
