/*
 * Turns reflected method parameters and return values into pins on an IDataPinFactory. Each pin is
 * made by building and compiling a small expression tree that calls the factory's generic creation
 * method, closed over the pin's run-time type. Pin names and orders come from parameter names,
 * OrderAttribute and ReturnValueNameAttribute; except for custom outputs, the parameter's or
 * method's attributes are also handed to the pin metadata. Defaults come from TryGetDefault: a
 * declared default, else a friendly type default, then wrapped in a one-slice Spread or array for
 * collection types. Inputs come back as expressions reading the pin's Value, so compiled calls see
 * the current pin value.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

using SeldaVik.API;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;

#pragma warning disable CS0168 // Variable is declared but never used

namespace SeldaVik.Runtime.Graph
{
    public static class ExpressionPinsExtensions
    {
        /// <summary>
        /// Finds a default in three steps: the parameter's declared default, else the friendly
        /// default of parameterType, then the collection step. For Spread&lt;&gt; or array types
        /// that step replaces the found value with a one-slice collection and reports true even
        /// when both lookups failed. Example: when the earlier steps leave null for a float[]
        /// parameter, the result is true and a length-1 float array holding the friendly float
        /// default.
        /// </summary>
        public static bool TryGetDefault(this ParameterInfo parameterInfo, Type parameterType, out object defaultValue)
        {
            var parameterDefaultValue = ReflectionUtilities.TryParameterDefaultValue(parameterInfo, out defaultValue);
            if (!parameterDefaultValue)
            {
                // Only reached when there is no declared default; parameterType is the possibly
                // transformed type, not necessarily parameterInfo.ParameterType.
                parameterDefaultValue = ReflectionUtilities.TryGetFriendlyDefault(parameterType, out defaultValue);
            }

            object collectionDefault;
            // Runs whether or not a default was found. It returns true for every Spread<> and
            // array type, so such parameters are always reported as having a default.
            if (TrySetCollectionFirstItemDefault(parameterType, defaultValue, out collectionDefault))
            {
                defaultValue = collectionDefault;
                parameterDefaultValue = true;
            }
            return parameterDefaultValue;
        }


        /// <summary>
        /// Produces the expression a compiled method call uses for one argument. Two special cases
        /// return first, with pin set to null, so callers must accept a null pin: a time expression
        /// from the flare context, then an object id expression when the factory is also an
        /// INodeContainer. Otherwise it creates a data sink of the optionally transformed parameter
        /// type and seeds its default. It then returns an expression reading that sink's Value,
        /// which is read each time the compiled code runs, not once here.
        /// </summary>
        public static Expression CreateInputFromParameter(
            this IDataPinFactory pinFactory,
            IFlareContext flareContext,
            ParameterInfo parameterInfo,
            out IDataSinkPinInstance pin,
            Func<Type, Type> typeTransform = null)
        {
            {
                Expression timespanExpression;
                if (flareContext.TryGetTimeExpression(parameterInfo, out timespanExpression))
                {
                    pin = null;
                    return timespanExpression;
                }
            }

            if (pinFactory is INodeContainer)
            {
                var container = (INodeContainer)pinFactory;
                Expression containerIdExpression;
                if (container.TryGetObjectIdExpression(parameterInfo, out containerIdExpression))
                {
                    pin = null;
                    return containerIdExpression;
                }
            }

            // Order is 0 when the parameter has no OrderAttribute. typeTransform, when given,
            // replaces the declared type for the default lookup, the generic pin type and the
            // default conversion below.
            var pinOrder = parameterInfo.GetCustomAttribute<OrderAttribute>() == null ? 0 : parameterInfo.GetCustomAttribute<OrderAttribute>().Order;
            var parameterType = typeTransform != null ? typeTransform(parameterInfo.ParameterType) : parameterInfo.ParameterType;

            var parameterMetadata = new PropertyMetadata(ReflectionUtilities.ParameterName(parameterInfo), pinOrder);
            {
                // Each attribute on the parameter is passed to the metadata in turn, so pin
                // settings can be driven by parameter attributes.
                foreach (var attribute in parameterInfo.GetCustomAttributes())
                {
                    parameterMetadata.SetOptionalAttribute(attribute);
                }
            }

            object defaultValue;
            var valueIsDefined = parameterInfo.TryGetDefault(parameterType, out defaultValue);

            // The factory method is picked by its position in the array GetMethods returns. The
            // method at index 1 is called with metadata and a typed default, the one at index 2
            // with metadata only, so the two call shapes below must match the methods at those
            // positions.
            var createDataSinkMethodIndex = valueIsDefined ? 1 : 2;
            var createDataSinkMethod = typeof(IDataPinFactory).GetMethods()[createDataSinkMethodIndex].MakeGenericMethod(parameterType);
            var instanceExpression = Expression.Constant(pinFactory);
            var metadataExpression = Expression.Constant(parameterMetadata);
            var paramterInfoExpression = Expression.Constant(parameterInfo.Member);
            // The default is embedded as a constant and converted to the pin type, which unboxes
            // value types.
            var createDataSinkMethodExpression =
                valueIsDefined
                ? Expression.Call(instanceExpression, createDataSinkMethod, metadataExpression, Expression.Convert(Expression.Constant(defaultValue), parameterType))
                : Expression.Call(instanceExpression, createDataSinkMethod, metadataExpression);
            // The call result is boxed to object so a single Func<object> shape fits every pin
            // type. The lambda is compiled and run once right here, so the pin exists before this
            // method returns.
            var sinkExpression = Expression.Convert(createDataSinkMethodExpression, typeof(object));
            Func<object> sinkFunction = Expression.Lambda<Func<object>>(sinkExpression).Compile();
            var sinkInstance = (IDataSinkPinInstance)sinkFunction();
            if (valueIsDefined)
            {
                // SetDefault is found on the concrete pin type at run time and given the same
                // default that went to the factory. If that type has no public instance
                // SetDefault, GetMethod returns null and the Invoke call throws.
                var setDefaultMethod = sinkInstance.GetType().GetMethod("SetDefault", BindingFlags.Public | BindingFlags.Instance);
                setDefaultMethod.Invoke(sinkInstance, new object[] { defaultValue });
            }
            pin = sinkInstance;

            // returns value extractor expression, now with value set as default already
            return Expression.Property(Expression.Constant(sinkInstance), "Value");
        }

        public static IDataSourcePinInstance CreateReturnParameter(
            this IDataPinFactory container,
            MethodInfo methodInfo,
            Func<Type, Type> typeTransform = null)
        {
            // The output name comes from ReturnValueNameAttribute, falling back to "Output"; order
            // follows the method's OrderAttribute, defaulting to 0.
            var returnInfo = methodInfo.GetCustomAttribute<ReturnValueNameAttribute>();
            var parameterType = typeTransform != null ? typeTransform(methodInfo.ReturnType) : methodInfo.ReturnType;

            var name = returnInfo != null ? returnInfo.Name : "Output";
            var pinOrder = methodInfo.GetCustomAttribute<OrderAttribute>() == null ? 0 : methodInfo.GetCustomAttribute<OrderAttribute>().Order;

            var parameterMetadata = new PropertyMetadata(name, pinOrder);

            foreach (var attribute in methodInfo.GetCustomAttributes())
            {
                parameterMetadata.SetOptionalAttribute(attribute);
            }

            // CreateDataSource is closed over the return type and called through a compiled
            // lambda, so the result can be used as IDataSourcePinInstance without knowing that
            // type at compile time.
            var createDataSinkMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(new Type[] { parameterType });
            var instanceExpression = Expression.Constant(container);
            var metadataExpression = Expression.Constant(parameterMetadata);
            var createDataSinkMethodExpression = Expression.Call(instanceExpression, createDataSinkMethod, metadataExpression);
            var sinkExpression = Expression.Convert(createDataSinkMethodExpression, typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> sinkFunction = Expression.Lambda<Func<IDataSourcePinInstance>>(sinkExpression).Compile();
            return sinkFunction();
        }


        /// <summary>
        /// Builds a source pin named and ordered from a parameter rather than a return value. With
        /// applyDefault, RawValue is seeded from TryGetDefault. When no default is found and the
        /// type has a parameterless constructor, it is seeded with a new instance instead.
        /// Otherwise the factory's initial value is left as it is.
        /// </summary>
        public static IDataSourcePinInstance CreateOutputFromParameter(this IDataPinFactory container, ParameterInfo parameterInfo, Func<Type, Type> typeTransform = null, bool applyDefault = false)
        {   
    
            var pinOrder = parameterInfo.GetCustomAttribute<OrderAttribute>() == null ? 0 : parameterInfo.GetCustomAttribute<OrderAttribute>().Order;
         
            var parameterMetadata = new PropertyMetadata(ReflectionUtilities.ParameterName(parameterInfo), pinOrder);

            foreach (var attribute in parameterInfo.GetCustomAttributes())
            {
                parameterMetadata.SetOptionalAttribute(attribute);
            }

            var parameterType = typeTransform != null ? typeTransform(parameterInfo.ParameterType) : parameterInfo.ParameterType;
            var createDataSinkMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(new Type[] { parameterType });
            var instanceExpression = Expression.Constant(container);
            var metadataExpression = Expression.Constant(parameterMetadata);
            var createDataSinkMethodExpression = Expression.Call(instanceExpression, createDataSinkMethod, metadataExpression);
            var sinkExpression = Expression.Convert(createDataSinkMethodExpression, typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> sinkFunction = Expression.Lambda<Func<IDataSourcePinInstance>>(sinkExpression).Compile();
            var output = sinkFunction();

            if (applyDefault)
            {
                object defaultValue;
                var valueIsDefined = parameterInfo.TryGetDefault(parameterType, out defaultValue);
                if (valueIsDefined)
                {
                    output.RawValue = defaultValue;
                }
                else if (parameterType.HasParameterlessConstructor())
                {
                    output.RawValue = Activator.CreateInstance(parameterType);
                }
            }

            return output;
        }

        /// <summary>
        /// Creates a source pin of a type chosen at run time, with order 0 and no attribute
        /// metadata. The delegate nodes use it to publish their compiled delegates.
        /// </summary>
        public static IDataSourcePinInstance CreateCustomOutput(
            this IDataPinFactory container,
            string name,
            Type outputType)
        {
            var createDataSinkMethod = typeof(IDataPinFactory).GetMethod("CreateDataSource").MakeGenericMethod(new Type[] { outputType });

            var parameterMetadata = new PropertyMetadata(name, 0);
            var instanceExpression = Expression.Constant(container);
            var metadataExpression = Expression.Constant(parameterMetadata);
            var createDataSinkMethodExpression = Expression.Call(instanceExpression, createDataSinkMethod, metadataExpression);
            var sinkExpression = Expression.Convert(createDataSinkMethodExpression, typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> sinkFunction = Expression.Lambda<Func<IDataSourcePinInstance>>(sinkExpression).Compile();
            var output = sinkFunction();

            return output;
        }


        /// <summary>
        /// Wraps a default into a one-slice collection for Spread&lt;&gt; and array types and
        /// returns true; any other type gives false and a null output. A null default is first
        /// replaced by the element type's friendly default, so Spread&lt;float&gt; with null
        /// becomes a spread whose scalar is that float default.
        /// </summary>
        public static bool TrySetCollectionFirstItemDefault(this Type type, object defaultValue, out object arrayOutput)
        {
            // handle spreads
            if (type.IsGenericType && typeof(Spread<>) == type.GetGenericTypeDefinition())
            {
                if (defaultValue == null)
                {
                    ReflectionUtilities.TryGetFriendlyDefault(type.GetGenericArguments()[0], out defaultValue);
                }

                var collection = Activator.CreateInstance(type);
                // The spread is made with its parameterless constructor and filled through a
                // SetScalar method looked up by name.
                var setterMethod = type.GetMethod("SetScalar");
                setterMethod.Invoke(collection, new object[] { defaultValue });

                arrayOutput = collection;
                return true;

            }
            //handle arrays
            else if (type.IsArray)
            {
                if (defaultValue == null)
                {
                    ReflectionUtilities.TryGetFriendlyDefault(type.GetElementType(), out defaultValue);
                }

                // Arrays get exactly one element; a non-null default that is not assignable to the
                // element type makes SetValue throw.
                var collection = Array.CreateInstance(type.GetElementType(), 1);
                collection.SetValue(defaultValue, 0);
                arrayOutput = collection;
                return true;
            }
            else
            {
                arrayOutput = null;
                return false;
            }
        }
    }



}
