/*
 * Builds a >= predicate for TItem once, in the constructor, by passing
 * Expression.GreaterThanOrEqual to BinaryOperatorBuilder. The node can then evaluate it on two
 * items, or hand out the delegate itself for use elsewhere.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Generic
{
    [Stateful]
    public class GreaterThanEqual<TItem>
    {
        /// <summary>
        /// Built once per instance; Apply and Closed both use this same delegate.
        /// </summary>
        private System.Func<TItem, TItem, bool> function;

        public GreaterThanEqual()
        {
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>(
                (p1, p2) => System.Linq.Expressions.Expression.GreaterThanOrEqual(p1, p2));
        }

        [Metadata("flt.library.base.generic.greaterthanequal", ">=", "Generic",
        Author = @"Seldavik",
        Help = "")]
        [Operator(false)]
        public bool Apply(TItem item1, TItem item2)
        {
            return function(item1, item2);
        }

        [Metadata("flt.library.base.generic.greaterthanequal.closed", ">=", "Generic",
        SubCategory = "Closed",
        Author = @"Seldavik",
        Help = "")]
        [Operator(false)]
        public System.Func<TItem, TItem, bool> Closed()
        {
            // Returns the stored delegate rather than a new one, so repeated calls give the same
            // instance.
            return function;
        }
    }
}
