using System;
using System.Linq.Expressions;

namespace SeldaVik.Core.Reflection
{
    /// <summary>
    /// Compiles a two-argument operator on TItem from an expression factory, e.g.
    /// (a, b) => Expression.Add(a, b). A type without that operator throws when building.
    /// </summary>
    public static class BinaryOperatorBuilder
    {
        public static Func<TItem, TItem, TItem> BuildBinaryOperator<TItem>(Func<Expression, Expression, BinaryExpression> body)
        {
            var p1 = Expression.Parameter(typeof(TItem), "p1");
            var p2 = Expression.Parameter(typeof(TItem), "p2");
            return Expression.Lambda<Func<TItem, TItem, TItem>>(body(p1, p2), p1, p2).Compile();
        }

        public static Func<TItem, TItem, bool> BuildPredicateOperator<TItem>(Func<Expression, Expression, BinaryExpression> body)
        {
            var p1 = Expression.Parameter(typeof(TItem), "p1");
            var p2 = Expression.Parameter(typeof(TItem), "p2");
            return Expression.Lambda<Func<TItem, TItem, bool>>(body(p1, p2), p1, p2).Compile();
        }
    }
}
