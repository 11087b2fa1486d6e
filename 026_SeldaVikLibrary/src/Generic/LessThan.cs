/*
 * Follows the same pattern as the other comparison nodes, using Expression.LessThan. The predicate
 * for TItem is built in the constructor, Apply evaluates it, and Closed returns the delegate.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
    public class LessThan<TItem>
    {
        /// <summary>
        /// Set only in the constructor, so any cost or exception from building the expression
        /// occurs when the node is created, not on each Apply.
        /// </summary>
        private System.Func<TItem, TItem, bool> function;

        public LessThan()
        {
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>(
                (p1, p2) => System.Linq.Expressions.Expression.LessThan(p1, p2));
        }

        [Metadata("flt.library.base.generic.lessthan", "<", "Generic",
        Author = @"Seldavik",
        Help = "")]
        [Operator(false)]
        public bool Apply(TItem item1, TItem item2)
        {
            // The comparison is strict; with ints, Apply(3, 3) is false and Apply(2, 3) is true.
            return function(item1, item2);
        }

        [Metadata("flt.library.base.generic.lessthan.closed", "<", "Generic",
        SubCategory = "Closed",
        Author = @"Seldavik",
        Help = "")]
        [Operator(false)]
        public System.Func<TItem, TItem, bool> Closed()
        {
            return function;
        }
    }
}
