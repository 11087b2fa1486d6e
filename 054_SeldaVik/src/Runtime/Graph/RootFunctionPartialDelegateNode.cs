/*
 * Publishes a partially applied method as a Func delegate on the node's output pin. One end
 * parameter stays open as the delegate's argument: the first when head is true, otherwise the
 * last. Each remaining parameter becomes an input expression from CreateInputFromParameter.
 * Calling the delegate runs the method with the open argument plus whatever those inputs hold at
 * that moment, so Evaluate has nothing to do.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using SeldaVik.API;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public class RootFunctionPartialDelegateNode : IRootNodeInstance
    {
        protected IRootNodeContainer container;

        public void SetMethod(MethodInfo methodInfo, bool head)
        {
            this.methodInfo = methodInfo;
            this.head = head;
        }

        System.Reflection.MethodInfo methodInfo;
        bool head;

        public void Evaluate()
        {

        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (methodInfo != null)
            {
                this.AssignMethod(methodInfo, this.head);
            }

        }

        /// <summary>
        /// Example: for R M(float a, int b, string c) with head true, b and c become inputs and the
        /// output is Func&lt;float, R&gt;. With head false, a and b become inputs and the output is
        /// Func&lt;string, R&gt;. The method needs at least one parameter and must be static, as it
        /// is called with no instance.
        /// </summary>
        public void AssignMethod(MethodInfo function, bool head)
        {
            var delegateInputs = new List<Expression>();
            IDataSourcePinInstance output = null;

            var functionParams = function.GetParameters();
            var partialType = head ? functionParams[0].ParameterType : functionParams.Last().ParameterType;
            var partialInput = Expression.Parameter(partialType, "headInput");

            if (head)
            {
                for (var i = 1; i < functionParams.Length; i++)
                {
                    // The sink returned through out is not used; only the expression is kept.
                    delegateInputs.Add(container.CreateInputFromParameter(container.Context, functionParams[i], out var sink));
                }
            }
            else
            {
                for (var i = 0; i < functionParams.Length - 1; i++)
                {
                    delegateInputs.Add(container.CreateInputFromParameter(container.Context, functionParams[i], out var sink));
                }

            }

            var fullCollection = new List<Expression>();
            IEnumerable<Expression> preparedExpressions;
            
            preparedExpressions = delegateInputs;

            // The open parameter is placed first or last so the argument list matches the method's
            // parameter order.
            if (head) fullCollection.Add(partialInput);
            fullCollection.AddRange(preparedExpressions);
            if (!head) fullCollection.Add(partialInput);

            var lambdaExpression = Expression.Call(function, fullCollection);
            Delegate funcAssignment = Expression.Lambda(lambdaExpression, new ParameterExpression[] { partialInput }).Compile();

            var delegateType = typeof(Func<,>).MakeGenericType(partialType, function.ReturnType);
            output = container.CreateCustomOutput("Output", delegateType);

            var assignExpression = Expression.Assign(
            Expression.PropertyOrField(Expression.Constant(output), "RawValue"),
                    Expression.Convert(
                        Expression.Constant(funcAssignment),
                        delegateType)
            );

            var assignlambda = Expression.Lambda(assignExpression).Compile();
            assignlambda.DynamicInvoke();
        }
    }
}
