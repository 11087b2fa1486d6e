/*
 * Passes a value through a root patch: Output is a data source on the node's own container, while
 * Input is a data sink created through the pin factory supplied by SetSubPinFactory. Each Evaluate
 * copies Input to Output, so both setup calls must have run first. A rename sets the Output pin's
 * name to the node title, and Dispose removes the Input pin it created from that factory.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Nodes.Root.Generic
{
    [OpenGeneric]
    [RootPatchNode(Name= "Input", Category = "Generic", SystemName="flt.root.generic.input", AlwaysRun = true)]
    public class RootInputGenericNode <T> : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {
        IRootPatchPinFactory subPinFactory;
        IRootNodeContainer container;
        IDataSink<T> input;
        IDataSource<T> output;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            container.Renamed += OnRename;
            this.output = container.PinFactory.CreateDataSource<T>("Output");
        }

        public void Evaluate()
        {
            output.Value = input.Value;
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            subPinFactory = pinfactory;
            this.input = pinfactory.CreateDataSink<T>("Input");
        }

        private void OnRename(object sender, System.EventArgs e)
        {
            output.Name = container.Title.Value;
        }

        public void Dispose()
        {
            container.Renamed -= OnRename;

            if (subPinFactory != null)
            { 
                subPinFactory.DeletePin(input);
            }
        }
    }
}
