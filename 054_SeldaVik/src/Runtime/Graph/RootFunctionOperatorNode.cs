/*
 * Turns a method, optionally bound to a service object, into a node that calls the method on each
 * Evaluate. With a service instance, its public members marked with event or data attributes are
 * first bound to pins, plus an optional self output. MethodOperatorGenerator then builds the
 * action Evaluate runs and a disposable that Dispose releases. SetMethod, then AssignContainer
 * (which calls AssignMethod), must come before Evaluate, because evaluateAction stays null until
 * then.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

using SeldaVik.API;
using SeldaVik.Runtime.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Attributes;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Reflection;

#pragma warning disable 1591
#pragma warning disable CS0649
#pragma warning disable CS0168 // Variable is declared but never used

namespace SeldaVik.Runtime.Graph
{
    public class RootFunctionOperatorNode : IRootNodeInstance, IMethodAssigner, IDisposable
    {
        /// <summary>
        /// Object the method is called on and whose attributed members become pins; when null, no
        /// member pins are made.
        /// </summary>
        object serviceInstance;

        protected IRootNodeContainer container;

        Action evaluateAction;

        System.Reflection.MethodInfo methodInfo;

        /// <summary>
        /// Disposable returned by the operator generator and released in Dispose.
        /// </summary>
        System.IDisposable disposeTask;

        public void SetMethod(object objectInstance, System.Reflection.MethodInfo methodInfo)
        {
            this.methodInfo = methodInfo;
            this.serviceInstance = objectInstance;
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
        /// Copied into the build info when the operator is built, so it must be set before
        /// AssignContainer.
        /// </summary>
        public bool IgnoreFirst = false;

        public void AssignMethod(MethodInfo methodInfo)
        {
            if (serviceInstance != null)
            {
                // Settable properties are scanned for event sinks and data sinks, gettable ones
                // for event sources, and public instance fields for readonly data sources.
                var publicPropSinks = serviceInstance.GetType().GetPublicInstancePropertiesWithSetter();
                var publicPropSources = serviceInstance.GetType().GetPublicInstancePropertiesWithGetter();
                var publicFieldSinks = serviceInstance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);

                foreach (var sinkProp in publicPropSinks)
                {
                    if (sinkProp.GetCustomAttribute<EventSinkAttribute>() != null)
                    {
                        // The attach helpers are generic and closed over the member type by
                        // reflection, because that type is only known at run time.
                        var attachMethodInfo = typeof(EventPinFactoryExtensions).GetMethod("AttachEventSinkProperty").MakeGenericMethod(sinkProp.PropertyType);
                        attachMethodInfo.Invoke(null, new object[] { container.PinFactory, serviceInstance, sinkProp });
                    }
                }

                foreach (var sourceProp in publicPropSources)
                {
                    if (sourceProp.GetCustomAttribute<EventSourceAttribute>() != null)
                    {
                        var attachMethodInfo = typeof(EventPinFactoryExtensions).GetMethod("AttachEventSourceProperty").MakeGenericMethod(sourceProp.PropertyType);
                        attachMethodInfo.Invoke(null, new object[] { container.PinFactory, serviceInstance, sourceProp });
                    }
                }

                foreach (var sinkProp in publicPropSinks)
                {
                    if (sinkProp.GetCustomAttribute<DataSinkAttribute>() != null)
                    {
                        // Data sinks go through this class's own helpers and receive the container
                        // itself, while event pins use container.PinFactory.
                        var attachMethodInfo = typeof(RootFunctionOperatorNode).GetMethod("AttachDataSinkProperty").MakeGenericMethod(sinkProp.PropertyType);
                        attachMethodInfo.Invoke(null, new object[] { container, serviceInstance, sinkProp });
                    }
                }

                foreach (var memberInfo in publicFieldSinks)
                {
                    // Only readonly fields qualify, since the field value is read a single time
                    // when the pin is made.
                    if (memberInfo.GetCustomAttribute<ReadonlyDataSourceAttribute>() != null && memberInfo.IsInitOnly)
                    {
                        var attachMethodInfo = typeof(RootFunctionOperatorNode).GetMethod("AttachDataSourceProperty").MakeGenericMethod(memberInfo.PropertyOrFieldType());
                        attachMethodInfo.Invoke(null, new object[] { container, serviceInstance, memberInfo });
                    }
                }

                // With SelfOutputAttribute, the service instance itself is published on a source
                // pin typed as its run-time type.
                if (methodInfo.GetCustomAttribute(typeof(SelfOutputAttribute)) != null)
                {
                    var output = (SelfOutputAttribute)methodInfo.GetCustomAttribute(typeof(SelfOutputAttribute));
                    var attachMethodInfo = typeof(RootFunctionOperatorNode).GetMethod("AttachSelfOutput").MakeGenericMethod(serviceInstance.GetType());
                    attachMethodInfo.Invoke(null, new object[] { container, serviceInstance, output });
                }
            }


            // The generator builds the call from the method, the service instance and IgnoreFirst,
            // and returns the action Evaluate runs.
            this.evaluateAction = MethodOperatorGenerator.BuildStatelessOperator(container, container.Context, new MethodOperatorGenerator.MethodOperatorBuildInfo
            {
                MethodCall = methodInfo,
                IgnoreFirst = this.IgnoreFirst,
                ServiceInstance = this.serviceInstance
            }, out disposeTask);

            // A FlowControlAttribute adds a flow control entry to the container, named and
            // defaulted from the attribute.
            var FlowAttribute = this.methodInfo.GetCustomAttribute<FlowControlAttribute>();
            if (FlowAttribute != null)
            {
                container.AppendFlowControl(FlowAttribute.Name, FlowAttribute.Default, 100000);
            }
        }

        /// <summary>
        /// Writes the pin's value into the property when a link connects and writes null when it
        /// disconnects, which is why TProperty must be a reference type. The value is read when
        /// Connected fires, not on each evaluation. The cast throws if the factory returns another
        /// pin type.
        /// </summary>
        public static void AttachDataSinkProperty<TProperty>(IDataPinFactory pinFactory, object instance, PropertyInfo propertyInfo) where TProperty : class
        {
            var setterFunc = propertyInfo.BuildSetter<TProperty>(instance);
            var pin = pinFactory.CreateDataSink<TProperty>(propertyInfo.PropertyName());
            var pinInstance = (DataSinkPin<TProperty>)pin;
            pinInstance.Connected += (s, e) => { setterFunc(pin.Value); };
            pinInstance.Disconnected += (s, e) => { setterFunc(null); };

        }

        /// <summary>
        /// The field's current value is copied into the pin once.
        /// </summary>
        public static void AttachDataSourceProperty<TProperty>(IDataPinFactory pinFactory, object instance, FieldInfo memberInfo) where TProperty : class
        {
            var pin = pinFactory.CreateDataSource<TProperty>(memberInfo.PropertyName());
            pin.Value = (TProperty)memberInfo.GetValue(instance);
        }

        /// <summary>
        /// The pin's value is the service instance cast to its own run-time type.
        /// </summary>
        public static void AttachSelfOutput<TProperty>(IDataPinFactory pinFactory, object instance, SelfOutputAttribute attribute) where TProperty : class
        {
            var pin = pinFactory.CreateDataSource<TProperty>(attribute.name);
            pin.Value = (TProperty)instance;
        }

        public void Dispose()
        {
            serviceInstance.DisposeIfNeeded();

            // disposeTask stays null until AssignMethod has run.
            if (disposeTask != null)
            {
                disposeTask.Dispose();
            }
        }
    }
}
