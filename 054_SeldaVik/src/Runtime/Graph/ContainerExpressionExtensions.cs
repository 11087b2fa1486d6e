/*
 * Builds expression-tree fragments that feed system values into command parameters marked with
 * attributes. A TimeAttribute parameter is bound to the context's Time property, and an
 * ObjectIdAttribute parameter to the container's UniqueId. Both methods embed the object as a
 * constant, so the compiled expression reads the property's current value each time it runs. Each
 * method returns false with a null expression when its attribute is absent, and throws when the
 * parameter type is not supported.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public static class ContainerExpressionExtensions
    {

        /// <summary>
        /// Tries to bind a system value to a parameter to a command.
        /// </summary>
        public static bool TryGetTimeExpression(this IFlareContext context, ParameterInfo parameterInfo, out Expression expression)
        {
            var attr = parameterInfo.GetCustomAttribute<TimeAttribute>();
            if (attr != null)
            {
                // Only float, double and TimeSpan are accepted. Any other type falls through to
                // the ArgumentException below.
                if (parameterInfo.ParameterType == typeof(float)
                    || parameterInfo.ParameterType == typeof(double)
                    || parameterInfo.ParameterType == typeof(TimeSpan))
                {
                    // The property is looked up by name on the context's runtime type when the
                    // tree is built, so Expression.Property throws there if no Time property
                    // exists.
                    var prop = Expression.Property(Expression.Constant(context), "Time");
                    if (parameterInfo.ParameterType == typeof(TimeSpan))
                    {
                        expression = prop;
                        return true;
                    }
                    if (parameterInfo.ParameterType == typeof(double))
                    {
                        // TotalSeconds is read from the Time value, so Time must be a type with
                        // that property, as TimeSpan is.
                        expression = Expression.Property(prop, "TotalSeconds");
                        return true;
                    }
                    if (parameterInfo.ParameterType == typeof(float))
                    {
                        // TotalSeconds is a double, so float parameters get an explicit narrowing
                        // conversion. For example, 1.5 seconds becomes 1.5f.
                        expression = Expression.Convert(Expression.Property(prop, "TotalSeconds"), typeof(float));
                        return true;
                    }
                    // Not reachable with the type check above, because each accepted type returns
                    // in its own branch.
                    throw new NotSupportedException(
                        "Time parameter should have been set, if that error occurs please report the error code : TIMEATTRIBUTE");
                }
                throw new ArgumentException(
                    "Time attribute can only be mapped to float/double or Timespan data types");
            }
            expression = null;
            return false;
        }

        /// <summary>
        /// Tries to bind a system of a container to a parameter to a command.
        /// </summary>
        public static bool TryGetObjectIdExpression(this INodeContainer container, ParameterInfo parameterInfo, out Expression expression)
        {
            var attr = parameterInfo.GetCustomAttribute<ObjectIdAttribute>();
            if (attr != null)
            {

                if (parameterInfo.ParameterType == typeof(Guid))
                {
                    // Resolved on the container's runtime type. The parameter type must be exactly
                    // Guid; nullable or string ids reach the ArgumentException.
                    var prop = Expression.Property(Expression.Constant(container), "UniqueId");

                    expression = prop;
                    return true;

                }
                throw new ArgumentException(
                    "Object id attribute can only be mapped to guid data types");
            }
            expression = null;
            return false;
        }
    }
}
