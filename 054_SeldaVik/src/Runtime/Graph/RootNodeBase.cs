using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Runtime.Graph
{
    // Interface-only helper node (no FlowSource/FlowSink)
    // for breaking up data structures into their primitive field members.
    // e.g. : Vector2 -> {x: Float, y: Float}
    public class RootStructSplitNode<T> : IRootNodeInstance where T: struct
    {
        // Injected
        protected IRootNodeContainer container;

        // Evaluation action
        private Action evaluateAction;

        // Struct instance for field pin access
        private T data;

        // input data for the T struct itself
        private IDataSink<T> input;
        
        /// <summary>
        /// One entry per non-ignored public field, added in the order reflection returned the
        /// fields; this is the same order the assignments run in.
        /// </summary>
        private List<IDataSourcePinInstance> outputPins = new List<IDataSourcePinInstance>();

        public void Evaluate()
        {
            // The copy into data has to come before the compiled action, because that action reads
            // the fields of this copy and not of the sink.
            data = input.Value;
            evaluateAction();
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            // The pins are created here, so each instance must be given a container before
            // Evaluate is called; until then evaluateAction and input are null.
            AssignType();
        }
        public void AssignType()
        {
            PropertyMetadata metaInput = new PropertyMetadata("Input", PropertyCategory.Value);
            input = this.container.CreateDataSink<T>(metaInput);
            
            // get all fields in the struct type that are public
            var fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public);
            // When T has no public, non-ignored fields, the list stays empty and the block built
            // from it compiles to an action that does nothing.
            List<Expression> expressions = new List<Expression>();
            // for all fields that are not ignored, create a source for it
            foreach (var field in fields)
            {
                // skip all fields that have the Ignore attribute
                if (field.GetCustomAttribute<IgnoreAttribute>() is null)
                {
                    // get the method to create the pin
                    MethodInfo method = typeof(IDataPinFactory).GetMethods()[0].MakeGenericMethod(field.FieldType);
                    PropertyMetadata metaSource = new PropertyMetadata(field.Name, PropertyCategory.Value);
                    // The pin factory is chosen by its position in the order GetMethods returns,
                    // not by name. If the methods of IDataPinFactory are reordered, a different
                    // factory gets called here.
                    var source = (IDataSourcePinInstance)method.Invoke(container, new object[] { metaSource });

                    // build lambda that assigns the struct field to the source
                    var assign = Expression.Assign(Expression.PropertyOrField(Expression.Constant(source), "Value"), Expression.PropertyOrField(Expression.PropertyOrField(Expression.Constant(this), nameof(data)), field.Name));
                    // The source pin and this node are captured as constants, so the compiled
                    // action stays tied to this instance and these pins.
                    expressions.Add(assign);
                    // append the pin reference
                    outputPins.Add(source);
                }
            }
            var block = Expression.Block(expressions.ToArray());
            // Compiling happens once per container assignment. Each Evaluate then runs the field
            // copies directly, without going through reflection.
            evaluateAction = Expression.Lambda<Action>(block).Compile();
        }
    }

    // Interface helper node (no FlowSource/FlowSink)
    // for joining a struct type from it's primitive field members.
    // e.g. {x : Float, y: Float} -> Vector2 
    [ClosedGeneric]
    public class RootStructJoinNode<T> : IRootNodeInstance where T: struct
    {
        // Injected
        protected IRootNodeContainer container;

        // Evaluation action
        private Action evaluateAction;

        // Struct instance for field pin access
        private T data;

        // output data for the T struct itself
        private IDataSource<T> output;

        /// <summary>
        /// The field assignments have to run before data is published, otherwise output would carry
        /// the values from the previous evaluation.
        /// </summary>
        public void Evaluate()
        {
            // assign aggregate data
            evaluateAction();
            // assign struct containing aggregate data
            output.Value = data;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            AssignType();
        }
        public void AssignType()
        {
            // attach source to container
            PropertyMetadata meta = new PropertyMetadata("Output", PropertyCategory.Value);
            output = this.container.CreateDataSource<T>(meta);
            
            // get all fields in the struct type that are public
            var fields = typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public);
            List<Expression> expressions = new List<Expression>();
            // for all fields that are not ignored, create a aggregate sink for it
            foreach (var field in fields)
            {
                // skip all fields that have the Ignore attribute
                if (field.GetCustomAttribute<IgnoreAttribute>() is null)
                {
                    // find out if the field has a default attribute
                    var attribute = field.GetCustomAttribute<DefaultAttribute>();
                    // get the method to create the pin
#pragma warning disable CS0618
                    var m = attribute is null ? 2 : 1;
                    // GetMethods index 1 takes a metadata and a default value, and index 2 takes
                    // only the metadata. This is why the argument array that follows differs by
                    // one element.
                    MethodInfo method = typeof(IDataPinFactory).GetMethods()[m].MakeGenericMethod(field.FieldType);
                    PropertyMetadata metaSink = new PropertyMetadata(field.Name, PropertyCategory.Value);
                    // invoke method with or without default value
                    var sink = attribute is null ? (IDataSinkPinInstance)method.Invoke(container, new object[] { metaSink }) : (IDataSinkPinInstance)method.Invoke(container, new object[] { metaSink, attribute.DefaultValue });

                    // build lambda that assigns aggregate value to the struct field
                    var assign = Expression.Assign(Expression.PropertyOrField(Expression.PropertyOrField(Expression.Constant(this), nameof(data)), field.Name), Expression.PropertyOrField(Expression.Constant(sink), "Value"));
                    // Each assignment writes the sink's current Value into the field of the same
                    // name on the data copy.
                    expressions.Add(assign);
                    // append the pin reference
                    inputPin.Add(sink);
#pragma warning restore CS0618
                }
            }
            var block = Expression.Block(expressions.ToArray());
            // Fields left out or ignored keep whatever value data held before, which is default(T)
            // until they are assigned.
            evaluateAction = Expression.Lambda<Action>(block).Compile();
        }
        /// <summary>
        /// Holds the sinks in field order so that the node keeps references to every pin it
        /// created.
        /// </summary>
        private List<IDataSinkPinInstance> inputPin = new List<IDataSinkPinInstance>();
    }

}
