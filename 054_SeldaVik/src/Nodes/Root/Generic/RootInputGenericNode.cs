/*
 * Provides the generic Input and Output nodes. Each one pairs a pin created on its own container
 * with a pin created through the sub-pin factory passed to SetSubPinFactory, and Evaluate copies
 * the value between them. Input copies from the factory sink to its container's source, and Output
 * copies from its container's sink to the factory source. A rename sets the factory pin's name to
 * the container's title, a change to the Order parameter reorders that pin through the factory,
 * and Dispose removes the rename handler and deletes the pin.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Nodes.Root.Generic
{
    [RootPatchNode(Name = "Input", Category = "Generic", SystemName = "flt.root.generic.input", AlwaysRun = true)]
    [OpenGeneric]
    public class RootInputGenericNode<T>
        : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {
        private IRootPatchPinFactory subPinFactory;
        private IRootNodeContainer container;
        private INodeParameter<int> order;
        private IDataSink<T> input;
        private IDataSource<T> output;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            container.Renamed += OnRename;
            order = container.
                CreateParameter<int>("Order", 0);

            // OrderChanged uses subPinFactory and input, so Order must not change before
            // SetSubPinFactory has run.
            order.ValueChanged += OrderChanged;
            output = container.
                CreateDataSource<T>("Output");
        }

        private void OrderChanged(object sender, EventArgs e)
        {
            subPinFactory.SetOrder(input, order.Value);
        }

        public void Evaluate()
        {
             // input comes from the factory, not the container, so SetSubPinFactory must be called
             // before the first Evaluate.
             output.Value = input.Value ;
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            // The sink created here is the same object that Evaluate reads, that OrderChanged
            // reorders and that Dispose deletes.
            subPinFactory = pinfactory;
            //Since we are a input, we need to create a datasink
            input = pinfactory.CreateDataSink<T>(new PropertyMetadata("Input", 0));
        }

        /// <summary>
        /// The cast requires the factory to have returned an AbstractGenericSinkPin&lt;T&gt;.
        /// Without that, a rename throws InvalidCastException.
        /// </summary>
        private void OnRename(object sender, EventArgs e)
        {
            ((AbstractGenericSinkPin<T>)input).Name = container.Title.Value;
        }

        public void Dispose()
        {
            container.Renamed -= OnRename;
            // The null check covers a node disposed before SetSubPinFactory ran. container is used
            // without a check, so AssignContainer must have run.
            if (subPinFactory != null)
            {
                subPinFactory.DeletePin((IPinInstance)input);
            }
        }
    }

    /// <summary>
    /// Mirrors the Input node with the roles swapped: the container owns the inner Input sink and
    /// the factory owns the outer Output source.
    /// </summary>
    [RootPatchNode(Name = "Output", Category = "Generic", SystemName = "flt.root.generic.output", AlwaysRun = true)]
    [OpenGeneric]
    public class RootOutputGenericNode<T>
        : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {
        private IRootPatchPinFactory subPinFactory;
        private IRootNodeContainer container;
        private IDataSink<T> input;
        private IDataSource<T> output;
        private INodeParameter<int> order;

        public void AssignContainer(IRootNodeContainer container)
        {
           this.container=container;
           container.Renamed += OnRename;
            //Create our main input
           input = container.CreateDataSink<T>("Input");
           order = container.
               CreateParameter<int>("Order", 0);

           order.ValueChanged += OrderChanged;
        }

        private void OnRename(object sender, EventArgs e)
        {   
            ((AbstractGenericSourcePin<T>)output).Name = container.Title.Value;
        }

        private void OrderChanged(object sender, EventArgs e)
        {
            subPinFactory.SetOrder(output, order.Value);
        }

        public void Evaluate()
        {   
            // output exists only after SetSubPinFactory, so that call must come before the first
            // Evaluate.
            output.Value = input.Value;
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            subPinFactory = pinfactory;
             // The source created here is the same object that OnRename renames, that OrderChanged
             // reorders and that Dispose deletes.
             output = pinfactory
                        .CreateDataSource<T>(new PropertyMetadata("Output", 0));
        }

        public void Dispose()
        {
            container.Renamed -= OnRename;
            if (subPinFactory != null)
            {
                subPinFactory.DeletePin((IPinInstance)output);
            }
        }
    }
}
