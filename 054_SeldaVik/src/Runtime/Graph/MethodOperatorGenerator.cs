/*
 * Turns a reflected method into a compiled Action that reads the node's input pins, calls the
 * method and writes its results to output pins. BuildPins walks the parameters once, creating a
 * pin for each one except an ignored first parameter, and one call argument per parameter in
 * order, while collecting out variables and code that must run before the call.
 * CompleteCompilation appends the call, the return-value copy and the out-variable copies,
 * optionally wraps the block in a change check, and compiles it once. The stateless and stateful
 * builders differ only in the call target.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace SeldaVik.Runtime.Graph
{
    public static class MethodOperatorGenerator
    {
        public class MethodOperatorBuildInfo
        {
            public System.Reflection.MethodInfo MethodCall;
            public object ServiceInstance;
            public bool IgnoreFirst;
        }

        /// <summary>
        /// State filled by BuildPins and read by CompleteCompilation. outputs and outs grow
        /// together, so outputs[i] is the pin that receives outs[i]; oAssign holds the block's
        /// statements in run order; functionCallArguments must end with exactly one entry per
        /// method parameter.
        /// </summary>
        private class MethodOperatorBuildContext
        {
            public List<Expression> inputs = new List<Expression>();
            public List<IDataSinkPinInstance> inputPins = new List<IDataSinkPinInstance>();
            public List<IDataSourcePinInstance> outputs = new List<IDataSourcePinInstance>();
            public IDataSourcePinInstance returnValue = null;
            public List<Expression> functionCallArguments = new List<Expression>();
            public List<ParameterExpression> outs = new List<ParameterExpression>();
            public List<Expression> oAssign = new List<Expression>();
        }

        private static void BuildPins(IDataPinFactory pinFactory,
            IFlareContext flareContext,
            MethodOperatorBuildContext buildContext,
            MethodOperatorBuildInfo buildInfo)
        {
            bool first = true;

            foreach (var param in buildInfo.MethodCall.GetParameters())
            {
                // When IgnoreFirst is set, the first parameter gets no pin and receives the service
                // instance.
                if (first && buildInfo.IgnoreFirst)
                {
                    first = false;
                    buildContext.functionCallArguments.Add(Expression.Constant(buildInfo.ServiceInstance, param.ParameterType));
                    continue;
                }
                first = false;

                // An out parameter becomes a block variable of the by-ref type's element type,
                // whose value is copied to its output pin after the call.
                if (param.IsOut)
                {
                    var output = pinFactory.CreateOutputFromParameter(param, t => t.GetElementType());
                    var p = Expression.Variable(output.DataType);
                    buildContext.outputs.Add(output);
                    buildContext.outs.Add(p);
                    buildContext.functionCallArguments.Add(p);
                }
                else if (param.ParameterType.IsByRef)
                {
                    if (param.IsInputRefParameter())
                    {
                        // A ref input is read from its pin like an ordinary input, typed by the
                        // element type of the by-ref type.
                        var input = pinFactory.CreateInputFromParameter(flareContext, param, out IDataSinkPinInstance inputPinInstance, t => t.GetElementType());
                        buildContext.inputPins.Add(inputPinInstance);
                        buildContext.inputs.Add(input);
                        buildContext.functionCallArguments.Add(input);
                    }
                    else
                    {
                        // A ref parameter that is not an input is both read and written: its
                        // variable is first loaded from the pin's current Value, so the method
                        // sees the previous result, and is copied back to the pin after the call.
                        var output = pinFactory.CreateOutputFromParameter(param, t => t.GetElementType(), true);
                        var p = Expression.Variable(output.DataType);
                        buildContext.outputs.Add(output);
                        buildContext.outs.Add(p);
                        buildContext.functionCallArguments.Add(p);

                        buildContext.oAssign.Add(Expression.Assign(p, Expression.Property(Expression.Constant(output), "Value")));
                    }
                }
                else if (!param.IsOut)
                {
                    // A read-only list marked with DataCollectorAttribute: a pin for the element
                    // type is made by invoking a generic pin-factory method through reflection,
                    // and the method receives that object's Value.
                    if (param.ParameterType.IsGenericType &&
                        typeof(IReadOnlyList<>) == param.ParameterType.GetGenericTypeDefinition() &&
                        param.GetCustomAttribute<DataCollectorAttribute>() != null)
                    {
                        var pt = param.ParameterType.GetGenericArguments()[0];
                        var dc = typeof(IDataCollector<>).MakeGenericType(new Type[] { pt });

                        object defaultValue;
                        bool hasDefault = param.TryGetDefault(pt, out defaultValue);

                        var reg = (INodeContainer)pinFactory;
                        var metapin = new PropertyMetadata(param.ParameterName(), param.ParameterOrder(0));
                        var m = typeof(IDataPinFactory).GetMethods()[3].MakeGenericMethod(pt);
                        var ps = m.Invoke(pinFactory, new object[] { metapin });

                        var input = Expression.Property(Expression.Constant(ps), "Value");

                        buildContext.inputs.Add(input);
                        buildContext.functionCallArguments.Add(input);
                    }
                    else if (param.ParameterType.IsArray &&
                        param.GetCustomAttributes<ParamArrayAttribute>().Any())
                    {
                        // A params array becomes a DataSinkInputGroup of the element type, built
                        // with the pin factory cast to INodeContainer, so the factory must
                        // implement that interface; the group's Value is passed as the array.
                        var pt = param.ParameterType.GetElementType();
                        var dc = typeof(DataSinkInputGroup<>).MakeGenericType(new Type[] { pt });

                        object defaultValue;
                        bool hasDefault = param.TryGetDefault(pt, out defaultValue);

                        var reg = (INodeContainer)pinFactory;
                        var ps = Activator.CreateInstance(dc, reg, pinFactory, defaultValue, param.ParameterName());

                        var input = Expression.Property(Expression.Constant(ps), "Value");


                        buildContext.inputs.Add(input);
                        buildContext.functionCallArguments.Add(input);
                    }
                    else
                    {
                        // Only pins from this branch and ref inputs land in inputPins, so only
                        // they take part in the change check.
                        var input = pinFactory.CreateInputFromParameter(flareContext, param, out IDataSinkPinInstance inputPinInstance);

                        buildContext.inputPins.Add(inputPinInstance);
                        buildContext.inputs.Add(input);
                        buildContext.functionCallArguments.Add(input);
                    }
                }
                    
            }

            // A non-void method gets a return pin; CompleteCompilation stores the boxed result in
            // its RawValue.
            if (buildInfo.MethodCall.ReturnType != typeof(void))
            {
                buildContext.returnValue = pinFactory.CreateReturnParameter(buildInfo.MethodCall);
            }
        }

        private class Disposable : IDisposable
        {
            private readonly Action disposeAction;

            /// <summary>
            /// Runs the given action on each Dispose call; a null action is rejected here.
            /// </summary>
            public Disposable(Action disposeAction)
            {
                if (disposeAction == null) throw new ArgumentNullException("disposeAction");
                this.disposeAction = disposeAction;
            }

            public void Dispose()
            {
                disposeAction();
            }
        }

        /// <summary>
        /// Appends the call after the statements gathered so far. For int F(ref int a, out float b)
        /// the block loads a from its pin, calls F, stores the boxed int in the return pin's
        /// RawValue, then copies a and b to their pins. The out variables are scoped to this block.
        /// </summary>
        private static Action CompleteCompilation(MethodOperatorBuildInfo buildInfo, MethodOperatorBuildContext buildContext, Expression callExpression)
        {
            if (buildContext.returnValue != null)
            {
                var mc = Expression.Convert(callExpression, typeof(object));
                var p = Expression.PropertyOrField(Expression.Constant(buildContext.returnValue), "RawValue");
                var e = Expression.Assign(p, mc);
                buildContext.oAssign.Add(e);
            }
            else
            {
                buildContext.oAssign.Add(callExpression);
            }

            for (int i = 0; i < buildContext.outs.Count; i++)
            {
                var p = Expression.PropertyOrField(Expression.Constant(buildContext.outputs[i]), "RawValue");
                var con = Expression.Convert(buildContext.outs[i], typeof(object));
                var e = Expression.Assign(p, con);
                buildContext.oAssign.Add(e);
            }

            Expression body = Expression.Block(buildContext.outs, buildContext.oAssign);

            // Every input pin is cast to IChangedChecker, so a pin that does not implement it
            // fails here at build time; data-collector and params-array inputs are not in this
            // set.
            if (buildInfo.MethodCall.GetCustomAttribute<IfAnyChangedAttribute>() != null)
            {
                var ifAnyChanged = buildContext.inputPins.Select(ip => (IChangedChecker)ip).ToArray();
                body = ifAnyChanged.WrapIfAnyChanged(body);
            }

            // Compiled once; pins and instances are embedded as constants, so the Action stays
            // bound to these exact objects for its whole life.
            var exec = Expression.Lambda<Action>(body).Compile();

            return exec;
        }

        /// <summary>
        /// Returns true if the method is marked as disposable and returns a disposable value;
        /// <paramref name="disposeTask"/> then disposes the current return value.
        /// </summary>
        private static bool RequireDisposable(System.Reflection.MethodInfo methodCall, MethodOperatorBuildContext buildContext,
            out IDisposable disposeTask)
        {
            disposeTask = null;
            if (methodCall.GetCustomAttribute<DisposableAttribute>() != null)
            {
                if (buildContext.returnValue != null && typeof(IDisposable).IsAssignableFrom(buildContext.returnValue.DataType))
                {
                    IDataSourcePinInstance sourcePin = buildContext.returnValue;

                    // The closure reads RawValue when Dispose runs, so it disposes whatever the
                    // pin holds at that moment and skips null.
                    disposeTask = new Disposable(() =>
                    {
                        if (sourcePin.RawValue != null)
                        {
                            ((IDisposable)sourcePin.RawValue).Dispose();
                        }
                    });

                    return true;
                }
            }

            return false;
        }



        public static Action BuildStatelessOperator(
            IDataPinFactory pinFactory,
            IFlareContext flareContext,
            MethodOperatorBuildInfo buildInfo,
            out IDisposable disposeTask)
        {
            var buildContext = new MethodOperatorBuildContext();

            BuildPins(pinFactory, flareContext, buildContext, buildInfo);

            if (RequireDisposable(buildInfo.MethodCall, buildContext, out disposeTask))
            {
                // Added after BuildPins but before CompleteCompilation appends the call, so each
                // run disposes the previous return value just before a new one is produced.
                buildContext.oAssign.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));
            }

            // Without a service instance, or with IgnoreFirst, the method is called as static.
            var methodCallExpression = buildInfo.ServiceInstance != null && !buildInfo.IgnoreFirst ?
                Expression.Call(Expression.Constant(buildInfo.ServiceInstance), buildInfo.MethodCall, buildContext.functionCallArguments.ToArray()) :
                Expression.Call(buildInfo.MethodCall, buildContext.functionCallArguments.ToArray());

            var action = CompleteCompilation(buildInfo, buildContext, methodCallExpression);

            return action;
        }

        /// <summary>
        /// Like the stateless builder, except the method is always invoked on the given instance;
        /// BuildPins still honours IgnoreFirst, so ServiceInstance can then fill the first
        /// argument.
        /// </summary>
        public static Action BuildStatefulOperator(
            object instance,
            IDataPinFactory pinFactory,
            IFlareContext flareContext,
            MethodOperatorBuildInfo buildInfo,
            out IDisposable disposeTask)
        {
            var buildContext = new MethodOperatorBuildContext();

            BuildPins(pinFactory, flareContext, buildContext, buildInfo);

            if (RequireDisposable(buildInfo.MethodCall, buildContext, out disposeTask))
            {
                buildContext.oAssign.Add(Expression.Call(Expression.Constant(disposeTask), "Dispose", new Type[0]));
            }

            var iconst = Expression.Constant(instance);
            var methodCallExpression = Expression.Call(iconst, buildInfo.MethodCall, buildContext.functionCallArguments.ToArray());

            return CompleteCompilation(buildInfo,
                buildContext,
                methodCallExpression);
        }
    }
}
