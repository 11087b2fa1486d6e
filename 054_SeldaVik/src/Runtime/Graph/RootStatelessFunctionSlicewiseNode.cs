/*
 * A root node that runs a method slice by slice over spread inputs. SetMethod stores the method
 * and an optional instance. AssignContainer then, if a method is set, has MethodLoopGenerator
 * build the evaluate action from a call to CalculateSpreadMax. It also adds a flow-control input
 * when the method carries FlowControlAttribute. Evaluate only invokes the action that AssignMethod
 * built, so it needs AssignContainer to have run with a method set.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Reflection;
using SeldaVik.Runtime.Attributes;
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    public class RootStatelessFunctionSlicewiseNode : IRootNodeInstance, IMethodAssigner, IDisposable
    {
        MethodLoopGenerator.MethodLoopBuildResult buildResult;

        protected IRootNodeContainer container;
        Action evaluateAction;

        MethodInfo methodInfo;
        object instanceObject;
        IDisposable disposeTask;
        
        public void SetMethod(object objectInstance, MethodInfo methodInfo)
        {
            this.instanceObject = objectInstance;
            this.methodInfo = methodInfo;
        }

        public MethodInfo MethodInfo => methodInfo;

        public void Evaluate()
        {
            evaluateAction.Invoke();
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            if (methodInfo != null)
            {
                AssignMethod(methodInfo);
            }
        }
        
        /// <summary>
        /// The spread max is the largest input slice count, starting from 1, and any null or empty
        /// input returns 0 at once. For example, inputs with 3, 1 and 5 slices give 5, and inputs
        /// with 3 and 0 give 0. With no input pins the result is 1. It reads buildResult, which
        /// BuildStatelessOperator fills in.
        /// </summary>
        int CalculateSpreadMax()
        {
            int spreadMax = 1;
            for (int i = 0; i < buildResult.InputPins.Length; i++)
            {
                // The RawValue of every input pin must implement ISliceCount, or this cast throws.
                ISliceCount sliceCount = (ISliceCount)buildResult.InputPins[i].RawValue;
                if (sliceCount == null || sliceCount.SliceCount == 0)
                    return 0;
                spreadMax = Math.Max(spreadMax, sliceCount.SliceCount);
            }
            return spreadMax;
        }

        public void AssignMethod(MethodInfo methodInfo)
        {
            MethodLoopGenerator.MethodLoopBuildInfo buildInfo = new MethodLoopGenerator.MethodLoopBuildInfo();
            buildInfo.callingNode = this;
            buildInfo.methodCall = methodInfo;
            buildInfo.ServiceInstance = instanceObject;

            #region SpreadMaxExpression
            // The node itself is embedded as a constant, so the generated loop calls
            // CalculateSpreadMax on this instance.
            var nodeExpression = Expression.Constant(this);
            // The lookup is by name, for a non-public instance method with no parameters. Renaming
            // or changing CalculateSpreadMax makes this return null.
            var spreadMaxMtd = typeof(RootStatelessFunctionSlicewiseNode).GetMethod("CalculateSpreadMax", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { }, null);
            var spreadMaxCall = Expression.Call(nodeExpression, spreadMaxMtd);
            var spreadMaxLambda = Expression.Lambda<Action>(spreadMaxCall);
            buildInfo.spreadMaxCall = ExpressionSelector.SelectMethod(spreadMaxLambda);
            #endregion

            evaluateAction = MethodLoopGenerator.BuildStatelessOperator(container, container.Context,
                    buildInfo, out buildResult, out disposeTask);

            FlowControlAttribute flowControlAttribute = methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if (flowControlAttribute != null)
            {
                // Adds a flow-control input that takes its name and default value from the
                // attribute on the method.
                container.AppendFlowControl(flowControlAttribute.Name, flowControlAttribute.Default, 100000);
            }
        }

        public void Dispose()
        {
            if (instanceObject != null)
            {
                // The instance is cleared after it is disposed, so a second Dispose call does not
                // dispose it again.
                Core.Utilities.DisposeIfNeeded(instanceObject);
                instanceObject = null;
            }
            if (disposeTask !=null)
            {
                disposeTask.Dispose();
            }
        }
    }
}
