/*
 * A root node that publishes a method as a delegate. SetMethod stores the MethodInfo and ignores
 * the object instance. Once the container is assigned, it builds one input pin for each parameter
 * and a Func output pin whose value is a compiled call to that method. Evaluate does nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

using SeldaVik.Graph.Interface;
using SeldaVik.API;

namespace SeldaVik.Runtime.Graph
{
    public class RootSelfDelegateNode : IRootNodeInstance, IMethodAssigner
    {
        protected IRootNodeContainer container;
        
        MethodInfo methodInfo;

        
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }
        
        public MethodInfo MethodInfo => methodInfo;

        public void Evaluate()
        {   
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // If SetMethod has not been called first, no pins are created.
            if (methodInfo != null)
            {
                AssignMethod(methodInfo);
            }
        }
        
        /// <summary>
        /// Creates input pins according to the method parameters and an output pin holding a delegate that calls the method. 
        /// </summary>
        public void AssignMethod(MethodInfo function)
        {
            #region Input Expressions
            var parameters = function.GetParameters();
            var inputExpressions = new List<Expression>();

            IDataSourcePinInstance outputPin;
            for (int i = 0; i < parameters.Length; i++)
            {
                IDataSinkPinInstance sink;
                // The container creates an input pin for the parameter and returns an expression
                // that reads it; these expressions become the call's arguments in parameter order.
                var input = container.CreateInputFromParameter(container.Context, parameters[i], out sink);
                inputExpressions.Add(input);
            }
            #endregion

            // This overload of Expression.Call takes no instance, so it needs a static method.
            var call = Expression.Call(function, inputExpressions);

            // Expression.Lambda infers the delegate type Func<ReturnType> from the body; this
            // matches the sourceType used for the output pin.
            var delegateExpression = Expression.Lambda(call).Compile();
            var sourceType = typeof(Func<>).MakeGenericType(function.ReturnType);
            outputPin = container.CreateCustomOutput("Output", sourceType);

            // Compiles and runs a one-off assignment that stores the delegate in the output pin's
            // RawValue, converted to the Func type. It runs once here, not on each Evaluate.
            var assignExpr = Expression.Assign(Expression.PropertyOrField(Expression.Constant(outputPin), "RawValue"),
                Expression.Convert(Expression.Constant(delegateExpression), sourceType));

            var lambda = Expression.Lambda(assignExpr).Compile();
            lambda.DynamicInvoke();
        }
    }
}
