/*
 * Holds a <= predicate for TItem, produced by BinaryOperatorBuilder from
 * Expression.LessThanOrEqual in the constructor. Apply runs it on two items, and Closed returns it
 * for reuse.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
    public class LessThanEqual<TItem>
    {
        /// <summary>
        /// One delegate per instance, shared by Apply and Closed.
        /// </summary>
        private System.Func<TItem, TItem, bool> function;

        public LessThanEqual()
        {
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>(
                (p1, p2) => System.Linq.Expressions.Expression.LessThanOrEqual(p1, p2));
        }

        [Metadata("flt.library.base.generic.lessthanequal", "<=", "Generic",
        Author = @"Seldavik",
        Help = "")]
        [Operator(false)]
        public bool Apply(TItem item1, TItem item2)
        {
            // Unlike LessThan, equal items pass: with ints, Apply(3, 3) is true and Apply(4, 3) is
            // false.
            return function(item1, item2);
        }

        [Metadata("flt.library.base.generic.lessthanequal.closed", "<=", "Generic",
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
