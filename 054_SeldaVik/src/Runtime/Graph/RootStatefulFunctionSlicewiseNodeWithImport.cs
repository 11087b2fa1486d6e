/*
 * Runs the same slice-wise stateful loop as the new()-constrained variant, but for state types
 * built by a supplied factory. The factory passed to the constructor travels to
 * MethodLoopGenerator as the extra resize argument, so new slices get their state from it.
 * AssignContainer triggers AssignMethod, which builds the loop, fills buildResult and returns the
 * action Evaluate runs. Calling Evaluate earlier fails, because evaluateAction is still null.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

using SeldaVik.API;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Reflection;

namespace SeldaVik.Runtime.Graph
{
    public partial class RootStatefulFunctionSlicewiseNodeWithImport<TState> : IRootNodeInstance, IDisposable, IMethodAssigner
    {
        MethodLoopGenerator.MethodLoopBuildResult buildResult;
        Spread<TState> stateArray = new Spread<TState>(0);
        /// <summary>
        /// TState has no new() constraint here, so slice states come from this factory.
        /// </summary>
        Func<TState> elementConstructor;

        /// <summary>
        /// The factory must be given at construction, because AssignMethod passes it on to the
        /// generator.
        /// </summary>
        public RootStatefulFunctionSlicewiseNodeWithImport(Func<TState> elementConstructor)
        {
            this.elementConstructor = elementConstructor;
        }

        protected IRootNodeContainer container;

        Action evaluateAction;

        System.Reflection.MethodInfo methodInfo;

        System.IDisposable disposeTask;

        public void SetMethod(object objectInstance, System.Reflection.MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
        }

        public System.Reflection.MethodInfo MethodInfo
        {
            get { return methodInfo; }
        }

        public void Evaluate()
        {
            evaluateAction();
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            if (methodInfo != null)
            {
                this.AssignMethod(methodInfo);
            }
        }

        /// <summary>
        /// Same rule as the new()-constrained variant: 0 when any input is null or empty, else the
        /// largest slice count with a floor of 1. Example: inputs with 4 and 2 slices give 4, and
        /// no inputs give 1. buildResult must already be set, so this only works after
        /// AssignMethod.
        /// </summary>
        int CalculateSpreadMax()
        {
            var currentMaxCount = 1;
            for (var i = 0; i < buildResult.InputPins.Length; i++)
            {
                var val = (ISliceCount)buildResult.InputPins[i].RawValue;
                if (val == null || val.SliceCount == 0) return 0;

                currentMaxCount = Math.Max(currentMaxCount, val.SliceCount);
            }
            return currentMaxCount;
        }

        /// <summary>
        /// Builds the pins and the slice loop: the method runs on the state of each slice, and the
        /// states are resized to the spread max before the loop,
        /// new slices made by the imported element constructor.
        /// </summary>
        public void AssignMethod(MethodInfo methodInfo)
        {
            var buildInfo = new MethodLoopGenerator.MethodLoopBuildInfo();
            buildInfo.callingNode = this;
            buildInfo.methodCall = methodInfo;
            buildInfo.stateType = typeof(TState);
            buildInfo.stateArray = stateArray;
            // ResizeAndAppend takes the constructor as a third argument, supplied through
            // resizeStateArgument rather than bound into the delegate.
            Action<Spread<TState>, int, Func<TState>> resize = SpreadExtensions.ResizeAndAppend<TState>;
            buildInfo.resizeStateMethod = resize.Method;
            buildInfo.resizeStateArgument = elementConstructor;

            // Found by name with non-public flags because CalculateSpreadMax is private; the
            // lambda wrapping a call on this instance becomes spreadMaxCall.
            var spreadMaxMtd = GetType().GetMethod("CalculateSpreadMax", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { }, null);
            var spreadMaxLambda = Expression.Lambda<Action>(Expression.Call(Expression.Constant(this), spreadMaxMtd));
            buildInfo.spreadMaxCall = ExpressionSelector.SelectMethod(spreadMaxLambda);

            evaluateAction = MethodLoopGenerator.BuildStatefulOperator(container, container.Context,
                    buildInfo, out buildResult, out disposeTask);

            // A FlowControlAttribute on the method adds a flow control entry to the container,
            // named and defaulted from the attribute.
            var flowControlAttribute = methodInfo.GetCustomAttribute<SeldaVik.Runtime.Attributes.FlowControlAttribute>();
            if (flowControlAttribute != null)
            {
                container.AppendFlowControl(flowControlAttribute.Name, flowControlAttribute.Default, 100000);
            }
        }



        public void Dispose()
        {
            // disposeTask stays null until AssignMethod has run.
            if (disposeTask != null)
            {
                disposeTask.Dispose();
            }
        }
    }
}
