/*
 * Forwards one of a resizable set of inputs to a single output, chosen by an integer Switch pin.
 * The input pins live in a PinGroup whose size follows the Input Count parameter, limited to 2
 * through 128, and each evaluation indexes into the group's current pins.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton.Generic
{
    [AutomatonNode(Name = "Switch", Category = "Generic", SystemName = "flt.automaton.generic.switch")]
    [OpenGeneric()]
    public class AutomatonSwitchGenericNode<T> : IAutomatonNodeInstance
    {
        IAutomatonNodeContainer container;
        INodeParameter<int> inputCount;
        PinGroup<IDataSink<T>> inputs;
        IDataSink<int> switchPin;
        IDataSource<T> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            this.inputs = new PinGroup<IDataSink<T>>(container.PinFactory, CreatePin);
            this.inputCount = container.CreateParameter<int>("Input Count", 2).SetLimit(2, 128);
            // Attached before the initial Resize, so later changes to Input Count, including
            // plus/minus edits, add or remove Input pins.
            this.inputCount.ValueChanged += (object sender, EventArgs args) => this.inputs.Resize(inputCount.Value);

            this.switchPin = container.CreateSink<int>("Switch");
            this.output = container.CreateSource<T>("Output");

            // Starts with two pins, matching the parameter's default of 2.
            this.inputs.Resize(2);
            this.container.MarkPlusMinus(this.inputCount);
        }

        IDataSink<T> CreatePin(int idx)
        {
            return container.CreateSink<T>("Input " + idx);
        }

        public void Evaluate()
        {
            // InfiniteModIndexer is given the current pin count, so the chosen index is computed
            // against the group as it stands after any resize.
            int index = MathUtils.InfiniteModIndexer(switchPin.Value, inputs.Pins.Count);
            this.output.Value = inputs.Pins[index].Value;
        }
    }
}
