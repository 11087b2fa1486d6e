/*
 * Finds the indexer getter and setter of Spread<T> for an element type and wraps them in call
 * expressions. The type name has each "&" removed and is resolved again, so a by-ref type such as
 * Int32& maps to Spread<Int32>.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

using SeldaVik.Core.Collections;

namespace SeldaVik.Runtime.Graph
{
    public static class SpreadExpressionExtensions
    {
        public static MethodInfo SpreadGetter(this Type type)
        {
            // Type.GetType returns null when the name cannot be resolved, and the MakeGenericType
            // call after it then throws.
            var typeName = type.AssemblyQualifiedName.Replace("&", "");
            var listype = Type.GetType(typeName);
            var spreadType = typeof(Spread<>).MakeGenericType(listype);
            // The first property of Spread<T> that has index parameters is taken as the indexer.
            // GetGetMethod returns only a public getter.
            return spreadType.GetProperties().Where(p => p.GetIndexParameters().Any()).First().GetGetMethod();
        }

        public static MethodInfo SpreadSetter(this Type type)
        {
            var typeName = type.AssemblyQualifiedName.Replace("&", "");
            var listype = Type.GetType(typeName);
            var spreadType = typeof(Spread<>).MakeGenericType(listype);
            return spreadType.GetProperties().Where(p => p.GetIndexParameters().Any()).First().GetSetMethod();
        }

        public static Expression SpreadGetterExpression(this Type type, Expression instanceExpression, Expression indexExpression)
        {
            return Expression.Call(instanceExpression, type.SpreadGetter(), indexExpression);
        }

        public static Expression SpreadSetterExpression(this Type type, Expression instanceExpressiontance, Expression indexExpression, Expression valueExpression)
        {
            // The setter's arguments are the index and then the value, in the order the indexer's
            // set accessor expects.
            return Expression.Call(instanceExpressiontance, type.SpreadSetter(), indexExpression, valueExpression);
        }
    }
}
