/*
 * Exposes a method as a graph node whose only output pin carries a delegate that calls the method
 * with all of its parameters. SetMethod stores the method; AssignContainer stores the container
 * and then calls AssignMethod. AssignMethod compiles a lambda with one parameter expression per
 * argument and writes it into the output's RawValue once. Evaluate has nothing to do, because
 * consumers invoke the delegate themselves.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Reflection;

#pragma warning disable CS0649

namespace SeldaVik.Runtime.Graph
{
    public class RootFunctionClosedDelegateNode : IRootNodeInstance, IMethodAssigner
    {
        protected IRootNodeContainer container;

        /// <summary>
        /// objectInstance is not kept; the method is later called with no instance.
        /// </summary>
        public void SetMethod(object objectInstance, System.Reflection.MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        System.Reflection.MethodInfo methodInfo;
        public System.Reflection.MethodInfo MethodInfo
        {
            get { return methodInfo; }
        }

        public void Evaluate()
        {

        }

        /// <summary>
        /// The container must be set before AssignMethod runs, since the output pin is created
        /// through it. If SetMethod was not called first, no pin is built here.
        /// </summary>
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (methodInfo != null)
            {
                this.AssignMethod(methodInfo);
            }
        }

        public void AssignMethod(System.Reflection.MethodInfo function)
        {
            IDataSourcePinInstance output = null;

            var parameterInfos = function.GetParameters();

            var parameters = new List<System.Linq.Expressions.ParameterExpression>();
            for (var i = 0; i < parameterInfos.Length; i++)
            {
                var parameter = System.Linq.Expressions.Expression.Parameter(parameterInfos[i].ParameterType, parameterInfos[i].Name);
                parameters.Add(parameter);
            }

            // Expression.Call with no instance expression needs a static method and throws for an
            // instance method.
            var lambdaExpression = System.Linq.Expressions.Expression.Call(function, parameters);
            Delegate funcAssignment = System.Linq.Expressions.Expression.Lambda(lambdaExpression, parameters).Compile();

            // The pin type comes from GetFuncDelegateType, and the compiled delegate is converted
            // to that type when it is stored.
            var delegateType = function.GetFuncDelegateType();
            output = container.CreateCustomOutput("Output", delegateType);

            var assignExpression = System.Linq.Expressions.Expression.Assign(
            System.Linq.Expressions.Expression.PropertyOrField(System.Linq.Expressions.Expression.Constant(output), "RawValue"),
                    System.Linq.Expressions.Expression.Convert(
                        System.Linq.Expressions.Expression.Constant(funcAssignment),
                        delegateType)
            );

            var assignlambda = System.Linq.Expressions.Expression.Lambda(assignExpression).Compile();
            assignlambda.DynamicInvoke();
        }
    }
}
