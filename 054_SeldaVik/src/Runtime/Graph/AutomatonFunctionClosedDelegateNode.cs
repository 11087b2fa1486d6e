/*
 * Exposes a static method as a function value: the node gets no input pins, only an "Output" pin
 * whose value is a delegate that calls the method. The work happens once in AssignMethod, which
 * AssignContainer runs after SetMethod. Evaluate does nothing because the output does not change
 * afterwards.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Reflection;
using SeldaVik.Core.Attributes;
using SeldaVik.Core;
using SeldaVik.Runtime.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public class AutomatonFunctionClosedDelegateNode : IAutomatonNodeInstance, IMethodAssigner
    {
        protected IAutomatonNodeContainer container;

        private MethodInfo methodInfo;

        /// <summary>
        /// objectInstance is not kept; only the method is stored.
        /// </summary>
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public MethodInfo MethodInfo => methodInfo;

        public void Evaluate()
        {

        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            if (methodInfo != null)
                AssignMethod(methodInfo);
        }

        public void AssignMethod(MethodInfo function)
        {
            IDataSourcePinInstance outputPin = null;

            var parameters = function.GetParameters();

            var parameterExpressions = new List<ParameterExpression>();

            foreach (var t in parameters)
            {
                var p = Expression.Parameter(t.ParameterType, t.Name);
                parameterExpressions.Add(p);
            }

            // Expression.Call without an instance requires function to be static; each lambda
            // parameter is passed straight through as an argument.
            var call = Expression.Call(function, parameterExpressions);
            var lambda = Expression.Lambda(call, parameterExpressions).Compile();

            // The delegate type comes from GetFuncDelegateType, and the compiled lambda is
            // converted to that type before it is stored.
            var funcType = function.GetFuncDelegateType();

            outputPin = container.CreateCustomOutput("Output", funcType);
            // The assignment to RawValue is built as an expression, compiled and run once, which
            // stores the delegate in the pin.
            var value = Expression.Assign(
                    Expression.PropertyOrField(Expression.Constant(outputPin), "RawValue"),
                    Expression.Convert(
                        Expression.Constant(lambda),
                        funcType)
                    );
            var aslambda = Expression.Lambda(value);
            var aslambdaCompiled = aslambda.Compile();
            aslambdaCompiled.DynamicInvoke();
        }
    }
}
