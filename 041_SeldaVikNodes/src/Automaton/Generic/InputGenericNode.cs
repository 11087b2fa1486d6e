/*
 * Passes a value from an inner pin factory to an ordinary output: the output is created with the
 * container, the input later through SetSubPinFactory, and Evaluate copies one to the other, so
 * SetSubPinFactory must have run before the first Evaluate. The output pin is renamed to follow
 * the container's title.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.Generic
{
	[AutomatonNode(Name = "Input", Category = "Generic", SystemName = "flt.automaton.generic.input")]
    [OpenGeneric()]
    public class InputGenericNode<T> : IAutomatonNodeInstance, IInletNode<IAutomatonPinFactory>, IDisposable
    {
        IAutomatonNodeContainer container;
        IDataSink<T> input;
        IDataSource<T> output;

        public void AssignContainer(IAutomatonNodeContainer container) 
        {
            this.container = container;
            container.Renamed += OnRename;
            this.output = container.CreateSource<T>("Output");
        }

        public void Evaluate()
        {
            this.output.Value = this.input.Value;
        }

        public void SetSubPinFactory(IAutomatonPinFactory pinfactory) 
        {
            this.input = pinfactory.CreateSink<T>("Input");
        }

        /// <summary>
        /// Assumes the source made by CreateSource&lt;T&gt; is an
        /// AbstractGenericSourcePin&lt;T&gt;; otherwise the cast throws.
        /// </summary>
        void OnRename(object sender, EventArgs e)
        {
            ((AbstractGenericSourcePin<T>)this.output).Name = this.container.Title.Value;
        }

        /// <summary>
        /// Removes the handler added in AssignContainer, so the container no longer calls into this
        /// node after disposal.
        /// </summary>
        public void Dispose()
        {
            this.container.Renamed -= OnRename;
        }
    }
}
