/*
 * Turns a static method into a partially applied function: one parameter is left open and every
 * other parameter becomes an input pin. The result is published once on an "Output" pin, as a Func
 * from the open parameter's type to the return type. Evaluate is empty because the delegate itself
 * reads the input pins each time it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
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
    public class AutomatonFunctionPartialDelegateNode : IAutomatonNodeInstance
    {
        protected IAutomatonNodeContainer container;

        private MethodInfo methodInfo;
        /// <summary>
        /// True leaves the first parameter open; false leaves the last one open.
        /// </summary>
        private bool head;

        public void SetMethod(MethodInfo methodInfo, bool head)
        {
            this.methodInfo = methodInfo;
            this.head = head;
        }

        public void Evaluate()
        {
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            if(methodInfo != null)
               AssignMethod(methodInfo,head);
        }

        public void AssignMethod(MethodInfo function, bool head)
        {   
            var methodInputs = new List<Expression>();

            IDataSourcePinInstance outputPin = null;

            var parameters = function.GetParameters();
            
            // The method needs at least one parameter, because both parameters[0] and Last() fail
            // on an empty array.
            var headType = head ? parameters[0].ParameterType : parameters.Last().ParameterType;

            var firstParameter = Expression.Parameter(headType, "headInput");
            foreach (var p in head ? parameters.Skip(1) : parameters.Take(parameters.Length-1))
            {
                var pInput = container.CreateInputFromParameter(p);
                methodInputs.Add(pInput);

            }

            var allInputs = new List<Expression>();
            var partialInputs = methodInputs;
            // Arguments keep the method's order: the open parameter goes first when head is set
            // and last otherwise. Example: for f(int x, string s), head true gives Func<int, R>
            // with s as a pin, and head false gives Func<string, R> with x as a pin.
            if(head)
            {
                allInputs.Add(firstParameter);
            }

            allInputs.AddRange(partialInputs);

            if(!head)
                allInputs.Add(firstParameter);

            var call = Expression.Call(function, allInputs);

            // The pin reads stay inside the lambda body, so they run on each call of the delegate,
            // not now.
            var lambda = Expression.Lambda(call, firstParameter).Compile();

            var funcType = typeof(Func<,>).MakeGenericType(headType, function.ReturnType);
            outputPin = container.CreateCustomOutput("Output", funcType);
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
