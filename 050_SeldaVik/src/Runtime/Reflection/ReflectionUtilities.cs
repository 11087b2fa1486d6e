/*
 * Reads pin metadata through reflection: display names from NameAttribute or a spaced form of the
 * identifier, order from OrderAttribute, whether a parameter is an input, and default values. A
 * default comes first from the C# optional-parameter value, then from a DefaultAttribute converted
 * to the parameter type. By-ref types are reduced to their element type on both paths, and
 * Spread<> is reduced only on the attribute path. TryGetFriendlyDefault gives usable starting
 * values for strings and SharpDX identity types.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using System;
using System.Reflection;
using SeldaVik.Core.Collections;
using SharpDX;

namespace SeldaVik.Runtime.Reflection
{
    public static class ReflectionUtilities
    {     
        public static string ParameterName(this ParameterInfo parameterInfo)
        {
            var nameAttrib = parameterInfo.GetCustomAttribute<NameAttribute>();
            return nameAttrib != null ? nameAttrib.Name : StringExtensionMethods.SpaceCamelCap(parameterInfo.Name);
        }

        public static int ParameterOrder(this ParameterInfo parameterInfo, int defaultOrder)
        {
            var orderAttrib = parameterInfo.GetCustomAttribute<OrderAttribute>();
            // defaultOrder is returned when no OrderAttribute is present, so callers can pass the
            // parameter's position.
            return orderAttrib != null ? orderAttrib.Order : defaultOrder;
        }

        public static string PropertyName(this MemberInfo propertyInfo)
        {
            var nameAttrib = propertyInfo.GetCustomAttribute<NameAttribute>();
            return nameAttrib != null ? nameAttrib.Name : StringExtensionMethods.SpaceCamelCap(propertyInfo.Name);
        }

        public static bool TryParameterDefaultValue(this ParameterInfo parameterInfo, out object defaultValue)
        {
            return TryParameterDefaultValue(parameterInfo, parameterInfo.ParameterType, out defaultValue);
        }

        public static bool TryParameterDefaultValue(this ParameterInfo parameterInfo, Type type, out object defaultValue)
        {
            // ref and out parameters report a by-ref type, so the element type is used for any
            // conversion.
            if (type.IsByRef)
            {
                type = type.GetElementType();
            }

            // A C# optional value wins over a DefaultAttribute, and it returns true even when the
            // declared default is null.
            if (parameterInfo.HasDefaultValue)
            {
                defaultValue = parameterInfo.DefaultValue;
                return true;
            }
            else
            {
                var defaultAttrib = parameterInfo.GetCustomAttribute<DefaultAttribute>();
                // For a Spread<T> parameter the attribute value is converted to T, for example
                // Spread<float> converts to float.
                if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
                {
                    type = type.GetGenericArguments()[0];
                }

                if (defaultAttrib != null)
                {
                    defaultValue = GetOrTryInstanciateDefault(defaultAttrib.DefaultValue, type);
                    // Returns false when the attribute's value is null, since the conversion then
                    // yields null.
                    return defaultValue != null;
                }
                else
                {
                    defaultValue = null;
                    return false;
                }
            }
        }

        public static bool TryGetFriendlyDefault(this Type type, out object defaultValue)
        {
            // The Matrix types and Quaternion get Identity rather than their all-zero default
            // value.
            if (type == typeof(string))
            {
                defaultValue = "";
                return true;
            }
            else if (type == typeof(Matrix))
            {
                defaultValue = Matrix.Identity;
                return true;
            }
            else if (type == typeof(Quaternion))
            {
                defaultValue = Quaternion.Identity;
                return true;
            }

            else if (type == typeof(Matrix3x2))
            {
                defaultValue = Matrix3x2.Identity;
                return true;
            }

            // All other types, value types included, report no friendly default.
            defaultValue = null;
            return false;
        }
        
        public static bool IsInputRefParameter(this ParameterInfo parameterInfo)
        {
            // True if any one of the three attributes is present.
            return parameterInfo.GetCustomAttribute<InAttribute>() != null 
                || parameterInfo.GetCustomAttribute<System.Runtime.InteropServices.InAttribute>() != null
                || parameterInfo.GetCustomAttribute<System.ComponentModel.ReadOnlyAttribute>() != null;
        }

        private static object GetOrTryInstanciateDefault(object defaultValue, Type parameterType)
        {
            if (defaultValue == null)
            {
                return null;
            }
            // Assignable values are returned as they are and primitive numeric values are converted;
            // otherwise a constructor of parameterType taking the value is invoked.
            // Activator throws if no such constructor exists.
            if (parameterType.IsInstanceOfType(defaultValue))
            {
                return defaultValue;
            }
            if (parameterType.IsPrimitive && defaultValue is IConvertible)
            {
                return Convert.ChangeType(defaultValue, parameterType, System.Globalization.CultureInfo.InvariantCulture);
            }
            if (parameterType != defaultValue.GetType())
            {
                return Activator.CreateInstance(parameterType, defaultValue);
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
