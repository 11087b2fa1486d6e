/*
 * Builds expression-tree pieces that read and write pin values for generated node code. Each pin
 * is embedded as a constant, so a compiled expression stays bound to the pin objects it was built
 * from. WrapIfAnyChanged combines these into a block that runs a body only when a change checker
 * reports a change, and then saves the state of every checker.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;

using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public static class PinsExpressionExtensions
    {
        public static Expression ValuePropertyExpression(this IDataSourcePinInstance instance)
        {
            // Expression.Constant takes the instance's runtime type, so the Value property is
            // looked up on the concrete pin class; building throws ArgumentException if that class
            // has no such property.
            return Expression.Property(Expression.Constant(instance), "Value");
        }

        public static Expression ValuePropertyExpression(this IDataSinkPinInstance instance)
        {
            return Expression.Property(Expression.Constant(instance), "Value");
        }

        public static Expression SliceCountPropertyExpression(this IDataSinkPinInstance instance)
        {
            // The object returned by Value must expose a SliceCount property, or building this
            // expression throws.
            return Expression.Property(instance.ValuePropertyExpression(), "SliceCount");
        }

        public static Expression SliceCountPropertyExpression(this IDataSourcePinInstance instance)
        {
            return Expression.Property(instance.ValuePropertyExpression(), "SliceCount");
        }

        public static Expression SetSliceCountExpression(this IDataSourcePinInstance instance, Expression spreadMaxVariableExpression)
        {
            // The assigned expression, such as a spread-max variable, must have the same type as
            // SliceCount.
            return Expression.Assign(instance.SliceCountPropertyExpression(), spreadMaxVariableExpression);
        }

        public static void AssignDefaultToSource(this IDataSourcePinInstance instance)
        {
            // Value types get their default value; a reference type needs a public parameterless
            // constructor, or this call throws.
            instance.RawValue = Activator.CreateInstance(instance.DataType);
        }

        public static Expression WrapIfAnyChanged(this IChangedChecker[] changeCheckers, Expression block)
        {
            // Looks up the static AnyChanged(IChangedChecker[]) overload, public or not, and wraps
            // a call to it in a lambda; the empty array exists only to fill the call's argument,
            // and ExpressionSelector recovers the method from that lambda.
            var anyChangedMtd = ExpressionSelector.SelectMethod(Expression.Lambda<Action>(
                Expression.Call(null, typeof(ChangedCheckerUtlities).GetMethod("AnyChanged", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IChangedChecker[]) }, null),
                    new Expression[] { Expression.NewArrayInit(typeof(IChangedChecker)) })));

            var saveAllMtd = ExpressionSelector.SelectMethod(Expression.Lambda<Action>(
                Expression.Call(null, typeof(ChangedCheckerUtlities).GetMethod("SaveAll", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IChangedChecker[]) }, null),
                    new Expression[] { Expression.NewArrayInit(typeof(IChangedChecker)) })));

            // SaveAll follows the if rather than sitting inside it, so the checkers record their
            // current state on every run, whether or not the body ran.
            var inlinedBlock = Expression.Block(
               Expression.IfThen(
                   Expression.Call(anyChangedMtd, Expression.Constant(changeCheckers)),
                   block),
               Expression.Call(saveAllMtd, Expression.Constant(changeCheckers)));

            return inlinedBlock;
        }
    }
}
