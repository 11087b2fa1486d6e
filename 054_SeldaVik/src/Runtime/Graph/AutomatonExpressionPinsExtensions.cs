/*
 * Turns reflected method parameters and return values into pins on an automaton node container.
 * Because the pin type is known only at run time, each method closes a generic container method
 * over that type. It wraps the call in a compiled lambda and invokes it once to get the pin.
 * CreateInputFromParameter returns an expression that reads the input pin's Value, so a node built
 * from it reads the current pin value each time it runs. The output creators return the source pin
 * itself for the caller to write.
 */
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Text;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public static class AutomatonExpressionPinsExtensions
    {
        #region calling 

        public static Expression CreateInputFromParameter(
            this IAutomatonNodeContainer container,
            ParameterInfo parameterInfo,
            out IDataSinkPinInstance pin)
        {
            Expression tmpExp;
            // we don't want to create pin for state time parameter
            if (container.Context.TryGetTimeExpression(parameterInfo, out tmpExp))
            {
                pin = null;
                return tmpExp;
            }

            // Order comes from OrderAttribute and is 0 when the parameter has none.
            int order = parameterInfo.GetCustomAttribute<OrderAttribute>() != null ? parameterInfo.GetCustomAttribute<OrderAttribute>().Order : 0;

            object defaultValue;

            // A declared C# default is preferred. Otherwise the type's friendly default is tried,
            // and the pin gets no default only if both attempts fail.
            bool isDefault = parameterInfo.TryParameterDefaultValue(out defaultValue);

            if (!isDefault)
            {
                isDefault = parameterInfo.ParameterType.TryGetFriendlyDefault(out defaultValue);
            }

            // Picks the container method by its position in GetMethods: index 1 is called with
            // name, default value and order, and index 2 with name and order only.
            int methodSettter = isDefault ? 1 : 2;

            // create the delegate for the pin creation and invoke it
            var methodInfo = typeof(IAutomatonNodeContainer).GetMethods()[methodSettter].MakeGenericMethod(parameterInfo.ParameterType);

            var containerC = Expression.Constant(container);
            var name = Expression.Constant(parameterInfo.ParameterName());
            var orderc = Expression.Constant(order);
            var paramInfo = Expression.Constant(parameterInfo.Member);
            // Example: for int count = 5, the index-1 method is closed over int and called with
            // the parameter's name, (int)5 and the order. The Convert makes the boxed default
            // match the generic parameter type.
            var callerExpr = isDefault ?
                Expression.Call(containerC, methodInfo, name, Expression.Convert(Expression.Constant(defaultValue), parameterInfo.ParameterType), orderc)
                : Expression.Call(containerC, methodInfo, name, orderc);

            var conv = Expression.Convert(callerExpr, typeof(object));
            Func<object> d = Expression.Lambda<Func<object>>(conv).Compile();

            var outP = (IDataSinkPinInstance)d();
            // SetDefault is looked up by name on the concrete pin type and invoked with the same
            // default value that was passed above.
            if (isDefault)
            {
                var typ = outP.GetType();
                var mi = typ.GetMethod("SetDefault", BindingFlags.Instance | BindingFlags.Public);
                mi.Invoke(outP, new object[1] { defaultValue });
            }
            ApplyEditorType(container, outP, parameterInfo);
            pin = outP;
            // A constant holds the pin, so the expression reads Value from this exact pin every
            // time it is evaluated.
            return Expression.Property(Expression.Constant(outP), "Value");
        }

        /// <summary>
        /// Same as the overload above, for callers that do not need the pin.
        /// </summary>
        public static Expression CreateInputFromParameter(
            this IAutomatonNodeContainer container, 
            ParameterInfo parameterInfo)
        {
            IDataSinkPinInstance pos;
            return container.CreateInputFromParameter(parameterInfo, out pos);
        }

        public static IDataSourcePinInstance CreateReturnParameter(
            this IAutomatonNodeContainer container, 
            MethodInfo methodInfo)
        {
            var retGetStrAttr = methodInfo.GetCustomAttribute<ReturnValueNameAttribute>();
            // The pin name comes from ReturnValueNameAttribute, or is "Output" when the method has
            // none.
            string retGetStr = retGetStrAttr != null ? retGetStrAttr.Name : "Output";

            int order = methodInfo.GetCustomAttribute<OrderAttribute>() != null ? methodInfo.GetCustomAttribute<OrderAttribute>().Order : 0;

            // create the delegate for the pin creation and invoke it
            var methodInfo0 = typeof(IAutomatonNodeContainer)
                .GetMethod("CreateSource")
                .MakeGenericMethod(methodInfo.ReturnType);

            var containerC = Expression.Constant(container);
            var name = Expression.Constant(retGetStr);
            var orderc = Expression.Constant(order);

            var conv = Expression.Convert(
                Expression.Call(containerC, methodInfo0, 
                name, orderc), typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> d = Expression.Lambda<Func<IDataSourcePinInstance>>(conv).Compile();

            return d();
        }

        /// <summary>
        /// Expects an out or ref parameter. Its by-ref type, such as Int32&amp;, is unwrapped with
        /// GetElementType so that the source pin carries Int32.
        /// </summary>
        public static IDataSourcePinInstance CreateOutputFromParameter(
            this IAutomatonNodeContainer container, 
            ParameterInfo parameterInfo)
        {   
            int order = parameterInfo.GetCustomAttribute<OrderAttribute>() != null ? parameterInfo.GetCustomAttribute<OrderAttribute>().Order : 0;

            // create the delegate for the pin creation and invoke it
            var methodInfo = typeof(IAutomatonNodeContainer)
                .GetMethod("CreateSource")
                .MakeGenericMethod(parameterInfo.ParameterType.GetElementType());

            var containerC = Expression.Constant(container);
            var name = Expression.Constant(parameterInfo.ParameterName());
            var orderc = Expression.Constant(order);

            var conv = Expression.Convert(
                Expression.Call(containerC, methodInfo, name, orderc), typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> d = Expression.Lambda<Func<IDataSourcePinInstance>>(conv).Compile();

            return d();
        }

        /// <summary>
        /// Creates a source pin of any given type with order 0; the delegate nodes use it for their
        /// Func-typed "Output" pins.
        /// </summary>
        public static IDataSourcePinInstance CreateCustomOutput(
            this IAutomatonNodeContainer container, 
            string name,
            Type outputType)
        {
            // create the delegate for the pin creation and invoke it
            var methodInfo = typeof(IAutomatonNodeContainer)
                .GetMethod("CreateSource")
                .MakeGenericMethod(outputType);

            var containerC = Expression.Constant(container);
            var namec = Expression.Constant(name);
            var orderc = Expression.Constant(0);

            var conv = Expression.Convert(
                Expression.Call(containerC, methodInfo, namec, orderc), typeof(IDataSourcePinInstance));
            Func<IDataSourcePinInstance> d = Expression.Lambda<Func<IDataSourcePinInstance>>(conv).Compile();

            return d();
        }




        /// <summary>
        /// Configures the editor behaviour of a freshly created input pin from attributes on the
        /// reflected parameter. Each setting is skipped when either the behaviour or the attribute
        /// is absent.
        /// </summary>
        public static void ApplyEditorType(
            this IAutomatonNodeContainer container,
            IDataSinkPinInstance pin, 
            ParameterInfo parameter)
        {
            // typed holds the string behaviour and stringBehaviour holds the bool behaviour for
            // the pin with this name. The first receives StringTypeAttribute.StringType, the
            // second BoolBehaviourAttribute.Behaviour.
            var typed = container.GetStringBehaviour(pin.Name);
            var stringBehaviour = container.GetBoolBehaviour(pin.Name);

            if (typed != null && parameter.GetCustomAttribute<StringTypeAttribute>() != null)
            {
                typed.SetType(parameter.GetCustomAttribute<StringTypeAttribute>().StringType);
            }

            if (stringBehaviour != null && parameter.GetCustomAttribute<BoolBehaviourAttribute>() != null)
            {
                stringBehaviour.SetBehaviour(parameter.GetCustomAttribute<BoolBehaviourAttribute>().Behaviour);
            }
        }

        #endregion // calling 


    }
}
