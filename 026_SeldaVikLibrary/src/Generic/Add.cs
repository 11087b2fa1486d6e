/*
 * Stateless generic helpers for the graph: compare two items, test membership, count items, read a
 * list by index, and an empty node marked to run every frame. Contains and Count answer false or 0
 * for a null list, and ElementAt returns default(TItem) when Utilities.IsNullOrEmpty reports the
 * list.
 */
using System.Linq;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [FunctionLibrary("Generics")]
public static class Add{
	[Metadata("flt.library.base.generics.compareto", "CompareTo", "Generic",
		Author = @"Seldavik",
		Help = "Performs a comparison between two elements")]
	[Slicewise(false), Operator(false)]
	public static int CompareTo<TItem>(TItem input1, TItem input2) where TItem : System.IComparable<TItem>{
        // If either argument is null the result is 0, the same as equal. For value types the null
        // checks are always false, so CompareTo decides.
        return input1 == null || input2 == null ? 0 : input1.CompareTo(input2);
	}
    [Metadata("flt.library.base.generics.contains", "Contains", "Generic",
        Author = @"Seldavik",
        Help = "Cheacks if a collection contains an item")]
    [Operator(false)]
    public static bool Contains<TItem>(IReadOnlyList<TItem> input, TItem item){
        // A null list answers false; otherwise the LINQ Enumerable.Contains extension does the
        // lookup.
        return input == null ? false : input.Contains(item);
    }
    [Metadata("flt.library.base.generics.count", "Count", "Generic",
        Author = @"Seldavik",
        Help = "Returns item count inside a collection")]
    [Operator(false)]
    public static int Count<TItem>(IReadOnlyList<TItem> input){
        return input == null ? 0 : input.Count;
    }
    [Metadata("flt.library.base.generics.elementat", "ElementAt", "Generic",
        Author = @"Seldavik",
        Help = "Returns item at the specified index")]
    [Operator(false)]
    public static TItem ElementAt<TItem>(IReadOnlyList<TItem> input, int index){
        if (Utilities.IsNullOrEmpty(input)){
            // An empty or null list has no slot to read, so default(TItem) is returned: null for
            // reference types and zero-filled for structs.
            return default(TItem);
    }
        // The raw index is not used directly; Utilities.InfiniteModIndexer turns the index and the
        // count into the slot that is read.
        return input[Utilities.InfiniteModIndexer(index, input.Count)];
    }
    /// <summary>
    /// The method body is empty and ignores input, so calling it does nothing by itself.
    /// </summary>
    [Metadata("flt.library.base.generics.forceupdate", "ForceUpdate", "Generic",
        Author = @"Seldavik",
        Help = "Forces this element to run every frame, unless the enabled pin is set to false"
    )]
    [Operator(true)]
    [FlowControl("Enabled", true)]
    public static void ForceUpdate<TItem>(TItem input){
    }
}
}
