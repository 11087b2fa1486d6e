/*
 * Wraps a method as a node: each parameter becomes an input or an output pin. AssignMethod
 * compiles one Action that calls the method with the current input values and writes the results
 * to the output pins. SetMethod, and SetInstance for instance-based calls, must come before
 * AssignContainer, which triggers AssignMethod. Evaluate then just runs the compiled Action.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;
using System.Reflection;
using System.Text;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Reflection;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Reflection;
using System.Reflection.Emit;

namespace SeldaVik.Runtime.Graph
{
    public class AutomatonFunctionOperatorNode : IAutomatonNodeInstance, IMethodAssigner, IDisposable
    {
        /// <summary>
        /// When true, the first parameter receives the stored instance as a constant and the method
        /// is called statically.
        /// </summary>
        public bool IgnoreFirst = false;

        private object serviceInstance;

        protected IAutomatonNodeContainer container;

        private Action evaluateAction;

        private MethodInfo methodInfo;

        /// <summary>
        /// When true, ref parameters become output pins; otherwise a ref parameter is treated as an
        /// input, since it is not marked out.
        /// </summary>
        public bool RefAsOutput;

        public void SetMethod(MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
            this.serviceInstance = objectInstance;
        }

        public MethodInfo MethodInfo =>methodInfo;

        // the instance must be set before the method is assigned
        public void SetInstance(object instance)
        {
            serviceInstance = instance;
        }

        public void Dispose()
        {
            serviceInstance.DisposeIfNeeded();
        }

        /// <summary>
        /// evaluateAction exists only after AssignMethod has run.
        /// </summary>
        public void Evaluate()
        {
            evaluateAction();
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            if (methodInfo != null)
                AssignMethod(methodInfo);
        }

        public void AssignMethod(MethodInfo function)
        {
            var methodInputs = new List<Expression>();
            var methodOutputs = new List<IDataSourcePinInstance>();
            IDataSourcePinInstance retValue = null;

            var allExpressions = new List<ParameterExpression>();
            // out and ref parameters are held in block variables whose values are copied to the output pins after the call
            // when IgnoreFirst is set, no pin is created for the first parameter
            var firstParam = true;
            foreach (var p in function.GetParameters())
            {
                // we don't wan't to create pin for instance
                if (!(firstParam && IgnoreFirst))
                {
                    // Ref-as-output and out parameters both get a block variable passed as the
                    // argument, so the call writes into it. The same index in methodOutputs and
                    // allExpressions pairs each variable with its pin.
                    if (p.ParameterType.IsByRef && RefAsOutput)
                    {
                        var op = container.CreateOutputFromParameter(p);
                        var poVar = Expression.Variable(op.DataType);
                        methodOutputs.Add(op);
                        allExpressions.Add(poVar);
                        methodInputs.Add(poVar);
                    }
                    else if (!p.IsOut)
                    {
                        // The returned expression reads the pin's Value, or is a time expression
                        // that has no pin.
                        var ipin = container.CreateInputFromParameter(p);
                        methodInputs.Add(ipin);
                    }
                    else
                    {
                        // outputs
                        var op = container.CreateOutputFromParameter(p);
                        var poVar = Expression.Variable(op.DataType);
                        methodOutputs.Add(op);
                        allExpressions.Add(poVar);
                        methodInputs.Add(poVar);
                    }
                }
                else
                {
                    // the first parameter receives the instance
                    methodInputs.Add(Expression.Constant(serviceInstance, p.ParameterType));
                }
                // Cleared after the first pass, so only parameter 0 can be replaced by the
                // instance.
                firstParam = false;
            }

            if (function.ReturnType != typeof(void))
            {
                retValue = container.CreateReturnParameter(function);
            }

            Expression call;
            // An instance call is made only when an instance is stored and is not already passed
            // as the first argument.
            if (serviceInstance != null && !IgnoreFirst)
            {
                call = Expression.Call(Expression.Constant(serviceInstance), function, methodInputs.ToArray());
            }
            else
            {
                call = Expression.Call(function, methodInputs.ToArray());
            }
            var allAssignments0 = new List<Expression>();

            // A return value is boxed to object and stored in the return pin's RawValue; a void
            // method is called as a plain statement.
            if(retValue != null)
            {
                var leConv = Expression.Convert(call, typeof(object));
                var leVal = Expression.PropertyOrField(Expression.Constant(retValue), "RawValue");
                var leBinAssign = Expression.Assign(leVal, leConv);
                allAssignments0.Add(leBinAssign);
            }
            else
            {
                allAssignments0.Add(call);
            }

            // Runs after the call inside the block, copying each written variable to its output
            // pin. Example: for static int Add(int a, int b, out int c), the block does
            // Output.RawValue = (object)Add(aPin.Value, bPin.Value, cVar) and then cPin.RawValue =
            // (object)cVar.
            for(int i = 0; i < allExpressions.Count; i++)
            {
                var leVal = Expression.PropertyOrField(Expression.Constant(methodOutputs[i]), "RawValue");
                var leConv = Expression.Convert(allExpressions[i], typeof(object));
                var leBinAssign = Expression.Assign(leVal, leConv);
                allAssignments0.Add(leBinAssign);
            }

            var block = Expression.Block(allExpressions, allAssignments0);

            // Compiled once here, so each Evaluate reruns the block without further reflection.
            evaluateAction = Expression.Lambda<Action>(block).Compile();
        }

    }
}
