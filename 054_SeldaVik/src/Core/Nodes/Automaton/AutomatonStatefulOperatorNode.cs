/*
 * Turns a method on a per-node state object into an automaton node: out parameters become output
 * pins, the other parameters become inputs, and a non-void return gets its own pin. SetMethod only
 * records the method, and AssignContainer compiles it, since pins come from the container.
 * Evaluate runs the compiled delegate, which calls the method and copies its results into the
 * pins' RawValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace SeldaVik.Core.Nodes.Automaton
{
    using API;
    using SeldaVik.Graph.Interface;
    using Runtime.Graph;

    public class AutomatonStatefulOperatorNode<TState> : IDisposable, IAutomatonNodeInstance, IMethodAssigner where TState : new()
    {
        public TState CurrentState { get { return currentState; } }

        TState currentState = new TState();

        Action evaluateAction;

        protected IAutomatonNodeContainer container;

        MethodInfo methodInfo;

        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            // objectInstance is ignored; the method is always invoked on currentState.
            this.methodInfo = methodInfo;
        }

        public MethodInfo MethodInfo => methodInfo;

        public void Evaluate()
        {
            // evaluateAction stays null until AssignMethod has run, so calling Evaluate before a
            // container is assigned throws.
            evaluateAction();
        }

        public void Dispose()
        {
            currentState.DisposeIfNeeded();
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            if (methodInfo!=null)
                AssignMethod(this.methodInfo);
        }

        /// <summary>
        /// Builds the call as an expression tree. Example: int Step(float a, out bool b) yields an
        /// input expression for a, an output pin and local variable for b, and a return pin, and
        /// the block becomes returnPin.RawValue = (object)Step(a, b); bPin.RawValue = (object)b.
        /// </summary>
        public void AssignMethod(MethodInfo function)
        {
            var parameters = new List<Expression>();
            var outputParameters = new List<IDataSourcePinInstance>();
            IDataSourcePinInstance returnparam = null;
            var methodCallParameters = new List<Expression>();
            var variables = new List<ParameterExpression>();

            foreach (var parameter in function.GetParameters())
            {
                if (!parameter.IsOut)
                {
                    var param = container.CreateInputFromParameter(parameter);
                    parameters.Add(param);
                    methodCallParameters.Add(param);
                }
                else
                {
                    // Generate an output pin and a variable of its data type
                    var pin = container.CreateOutputFromParameter(parameter);
                    var variable = Expression.Variable(pin.DataType);

                    // outputParameters and variables are filled together, so index i pairs each
                    // pin with its variable in the copy loop below.
                    outputParameters.Add(pin);
                    variables.Add(variable);

                    methodCallParameters.Add(variable);
                }
            }

            if (function.ReturnType != typeof(void))
            {
                returnparam = container.CreateReturnParameter(function);
            }

            var target = Expression.Constant(currentState);

            var methodCall = Expression.Call(target, function, methodCallParameters.ToArray());

            var expressions = new List<Expression>();

            if (returnparam != null)
            {
                var leftexp = Expression.Convert(methodCall, typeof(object));
                var rightexp = Expression.PropertyOrField(Expression.Constant(returnparam), "RawValue");
                var assignment = Expression.Assign(rightexp, leftexp);
                expressions.Add(assignment);
            }
            else
            {
                expressions.Add(methodCall);
            }



            // The copies come after the call because the out variables only hold values once the
            // method has run.
            for (int i = 0; i < variables.Count; i++)
            {
                var rightexp = Expression.PropertyOrField(Expression.Constant(outputParameters[i]), "RawValue");
                var leftexp = Expression.Convert(variables[i], typeof(object));

                var assignment = Expression.Assign(rightexp, leftexp);
                expressions.Add(assignment);
            }

            var blockexp = Expression.Block(variables, expressions);

             evaluateAction = Expression.Lambda<Action>(blockexp).Compile();
        }
        
    }
}
