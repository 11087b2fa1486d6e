/*
 * Mirrors the input node: Input is a data sink on the node's own container, and Output is a data
 * source created through the pin factory given to SetSubPinFactory. Evaluate copies Input to
 * Output, which needs both setup calls done first. A rename sets the Output pin's name to the node
 * title, and Dispose unsubscribes and deletes the Output pin from that factory.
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
    [RootPatchNode(Name= "Output", Category = "Generic", SystemName="flt.root.generic.output", AlwaysRun = true)]
    public class RootOutputGenericNode <T> : IRootNodeInstance, IInletNode<IRootPatchPinFactory>, IDisposable
    {
        IRootPatchPinFactory subPinFactory;
        IRootNodeContainer container;
        IDataSink<T> input;
        IDataSource<T> output;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            container.Renamed += OnRename;
            this.input = container.PinFactory.CreateDataSink<T>("Input");
        }

        private void OnRename(object sender, System.EventArgs e)
        {
            output.Name = container.Title.Value;
        }

        public void Evaluate()
        {
            output.Value = input.Value;
        }

        public void SetSubPinFactory(IRootPatchPinFactory pinfactory)
        {
            subPinFactory = pinfactory;
            this.output = pinfactory.CreateDataSource<T>("Output");
        }

        public void Dispose()
        {
            container.Renamed -= OnRename;

            // The check covers a node disposed before SetSubPinFactory ran, when there is no pin
            // to delete.
            if (subPinFactory != null)
            { 
                subPinFactory.DeletePin(output);
            }
        }
    }
}
