/*
 * Wraps one reflected method as a stateful root operator. The method is turned into a
 * parameterless action that Evaluate runs, and that action is built against a TState instance the
 * node creates itself and against the container's context. SetMethod only stores the method, and
 * the action is built when AssignContainer later supplies the container, so Evaluate needs that
 * build to have happened. Dispose releases the state and the disposable returned by the generator.
 */
using SeldaVik.API;
using SeldaVik.Core.Nodes.Automaton;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Reflection;

namespace SeldaVik.Core.Nodes.Automaton
{
    public class RootStatefulOperatorNode<TState> : IRootNodeInstance, IMethodAssigner, IDisposable
        where TState : new()
    {
        protected IRootNodeContainer container;

        public TState CurrentState { get { return currentState; } }

        public void Dispose()
        {
            Utilities.DisposeIfNeeded(currentState);
            if (disposeTask != null)
            {
                disposeTask.Dispose();
            }
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            if (methodInfo != null)
            {
                AssignMethod(methodInfo);
            }
        }

        TState currentState = new TState();

        Action evaluateAction;

        MethodInfo methodInfo;

        public void AssignMethod(MethodInfo function)
        {
            // Each build replaces the action and overwrites disposeTask. The container's Context
            // is read here, so AssignContainer must have set the container first.
            evaluateAction = MethodOperatorGenerator.BuildStatefulOperator(
                currentState,
                container,
                container.Context,
                new MethodOperatorGenerator.MethodOperatorBuildInfo()
                {
                    MethodCall = function,
                }, out disposeTask);
        }

        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public MethodInfo MethodInfo => methodInfo;

        public void Evaluate()
        {
            evaluateAction();
        }

        private IDisposable disposeTask;
    }
}
