/*
 * Forwards a value outward: each Evaluate copies the Input sink, created on the node's own
 * container, into an Output source created through the pin factory given to SetSubPinFactory.
 * AssignContainer and SetSubPinFactory must both have run before Evaluate, because each creates
 * one of the two pins. Renames of the node are mirrored onto the Output pin's name until Dispose
 * unsubscribes.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Nodes.Automaton.Generic
{
    [OpenGeneric]
    [AutomatonNode(Name= "Output", Category = "Generic", SystemName="flt.automaton.generic.output", AlwaysRun = true)]
    public class OutputGenericNode <T> : IAutomatonNodeInstance, IInletNode<IAutomatonPinFactory>, IDisposable
    {
        IAutomatonNodeContainer container;
        IDataSink<T> input;
        IDataSource<T> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            container.Renamed += OnRename;
            this.input = container.CreateSink<T>("Input", 0);
        }

        private void OnRename(object sender, System.EventArgs e)
        {
            ((AbstractGenericSourcePin<T>)output).Name = container.Title.Value;
        }

        public void Evaluate()
        {
            output.Value = input.Value;
        }

        public void SetSubPinFactory(IAutomatonPinFactory pinfactory)
        {
            this.output = pinfactory.CreateSource<T>("Output", 0);
        }

        public void Dispose()
        {
            container.Renamed -= OnRename;
        }
    }
}
