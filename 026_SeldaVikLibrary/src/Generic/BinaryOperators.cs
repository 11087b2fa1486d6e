/*
 * Wraps the four arithmetic operators and the greater-than comparison as generic objects over any
 * TItem. Each class builds one delegate in its constructor and keeps it in a field. To build it,
 * the class hands BinaryOperatorBuilder a lambda that turns the two parameter expressions into the
 * matching LINQ expression node. The applying method invokes that cached delegate on each call.
 * Closed hands out the same delegate, so callers can apply the operator themselves without another
 * build.
 */
using System;
using System.Linq.Expressions;

using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Maths;


namespace SeldaVik.Library.Generic
{
    #region Arithmetic

    /// <summary>
    /// Adds two items
    /// </summary>
    [Stateful]
    public class Adder<TItem>
    {
        /// <summary>
        /// Built once per instance in the constructor and then shared by Add and Closed; nothing
        /// reassigns it afterwards.
        /// </summary>
        private Func<TItem, TItem, TItem> function;
        
        public Adder()
        {             
            // For a TItem that defines no addition operator, Expression.Add throws
            // InvalidOperationException when this lambda is called.
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Add(p1, p2));
        }

        [Metadata("flt.library.base.generic.add", "+", "Generic", Author = "Seldavik", Help = "Adds two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            // Example: Adder<int> with 2 and 3 returns 5.
            return function.Invoke(item1, item2);
        }

        [Metadata("flt.library.base.generic.add.closed", "+", "Generic", SubCategory = "Closed", Author = "Seldavik", Help = "Adds two items", HeaderKey = "LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            // Returns the cached delegate itself, so every call hands out the same instance and no
            // expression is rebuilt.
            return function;
        }
    }

    /// <summary>
    /// Subtracts two items
    /// </summary>
    [Stateful]
    public class Subtraction<TItem>
    {       
        private Func<TItem, TItem, TItem> function;

        public Subtraction()
        {
            // Expression.Subtract yields the left operand minus the right one, so argument order
            // matters.
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Subtract(p1, p2));
        }

        [Metadata("flt.library.base.generic.subtract", "-", "Generic", Author="Seldavik", Help = "Subtracts two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            // Example: Subtraction<int> with 5 and 3 returns 2; with the items swapped it returns
            // -2.
            return function.Invoke(item1, item2);
        }

        [Metadata("flt.library.base.generic.subtract.closed", "-", "Generic", SubCategory="Closed", Author="Seldavik", Help="", HeaderKey="LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            return function;
        }
    }

    /// <summary>
    /// Multiplies two items
    /// </summary>
    [Stateful]
    public class Multiply<TItem>
    {
        private Func<TItem, TItem, TItem> function;
        
        public Multiply()
        {           
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Multiply(p1, p2));
        }

        [Metadata("flt.library.base.generic.multiply", "*", "Generic", Author = "Seldavik", Help = "Multiplies two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            // Example: Multiply<float> with 1.5 and 4 returns 6.
            return function.Invoke(item1, item2);
        }

        [Metadata("flt.library.base.generic.multiply.closed", "*", "Generic", SubCategory = "Closed", Author = "Seldavik", Help = "", HeaderKey = "LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            return function;
        }
    }

    /// <summary>
    /// Divides two items
    /// </summary>
    [Stateful]
    public class Divide<TItem>
    {             
        private Func<TItem, TItem, TItem> function;
        
        public Divide()
        {   
            // For an integer TItem, Expression.Divide truncates toward zero, and a zero divisor
            // throws DivideByZeroException when the delegate runs; for float or double it yields
            // infinity or NaN instead.
            function = BinaryOperatorBuilder.BuildBinaryOperator<TItem>((p1, p2) => Expression.Divide(p1, p2));
        }

        [Metadata("flt.library.base.generic.divide", "/", "Generic", Author="Seldavik", Help = "Divides two items")]
        [Operator(false)]
        public TItem Add(TItem item1, TItem item2)
        {
            // Example: Divide<int> with 7 and 2 returns 3, while Divide<float> with the same items
            // returns 3.5.
            return function.Invoke(item1, item2);
        }

        [Metadata("flt.library.base.generic.divide.closed", "/", "Generic", SubCategory="Closed", Author="Seldavik", Help="", HeaderKey="LambdaFunction")]
        [Operator(false)]
        public Func<TItem, TItem, TItem> Closed()
        {
            return function;
        }
    }

    #endregion Arithmetic

    #region Boolean

    /// <summary>
    /// Checks whether the first item is greater than the second
    /// </summary>
    [Stateful]
    public class GreaterThan<TItem>
    {
        private Func<TItem, TItem, bool> function;

        public GreaterThan()
        {
            // BuildPredicateOperator is used here because Expression.GreaterThan produces a bool
            // node, not a TItem.
            function = BinaryOperatorBuilder.BuildPredicateOperator<TItem>((p1, p2) => Expression.GreaterThan(p1, p2));
        }

        [Metadata("flt.library.base.generic.greaterthan", ">", "Generic", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public bool Apply(TItem item1, TItem item2)
        {
            // Example: GreaterThan<int> with 3 and 5 returns false; equal items also return false.
            return function.Invoke(item1, item2);
        }

        [Metadata("flt.library.base.generic.greaterthan.closed", ">", "Generic", SubCategory = "Closed", Author = "Seldavik", Help = "")]
        [Operator(false)]
        public Func<TItem, TItem, bool> Closed()
        {
            // Hands out the same cached predicate on every call.
            return function;
        }
    }

    #endregion Boolean
}
