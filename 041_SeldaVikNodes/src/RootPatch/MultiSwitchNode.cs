/*
 * Routes values in a generic node: each output copies the input whose number is read from the
 * index pin at the same position. Two parameters set the input count and the output count, and
 * their change handlers resize the pin groups to match. PreEvaluate records the inputs that the
 * current indexes select. NeedsUpdate then reports only those inputs, while IsLazy treats every
 * pin except the index pins as lazy.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System;
using System.Collections.Generic;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNode(Name = "MultiSwitch", Category = "Generic", SystemName = "flt.root.generic.multiswitch")]
    [OpenGeneric]
    public class MultiSwitchNode<T> : IRootNodeInstance
    {
        private IRootNodeContainer container;

        private INodeParameter<int> inputCount;
        private INodeParameter<int> outputCount;

        private PinGroup<IDataSink<int>> indexes;
        private PinGroup<IDataSink<T>> inputs;
        private PinGroup<IDataSource<T>> outputs;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            // Both counts are clamped to 2..20 and start at 2, so a new node has two inputs, two
            // index pins and two outputs.
            inputCount = this.container.CreateParameter<int>("Input Count", 2).SetLimit(2, 20);
            inputCount.ValueChanged += Input_ValueChanged;
            container.MarkPlusMinus(inputCount);
            outputCount = this.container.CreateParameter<int>("Output Count", 2).SetLimit(2, 20);
            outputCount.ValueChanged += Output_ValueChanged;

            inputs = new PinGroup<IDataSink<T>>(this.container.PinFactory, CreateInputPin);
            indexes = new PinGroup<IDataSink<int>>(this.container.PinFactory, CreateIndexPin);
            outputs = new PinGroup<IDataSource<T>>(this.container.PinFactory, CreateOutputPin);

            // The pin groups only get pins through Resize, so this first call builds the initial
            // set from the parameter values.
            inputs.Resize(inputCount.Value);
            indexes.Resize(outputCount.Value);
            outputs.Resize(outputCount.Value);
        }
        private IDataSink<int> CreateIndexPin(int i)
        {
            int v = i;
            // Each index defaults to 0, so until it is changed, every output selects input 0.
            return container.CreateDataSink<int>("Index " + v, 0, v);
        }
        private IDataSink<T> CreateInputPin(int i)
        {
            int v = i;
            int it = 10000;
            return container.CreateDataSink<T>("Input " + v, it + v);
        }
        private IDataSource<T> CreateOutputPin(int i)
        {
            int v = i;
            int it = 100000;
            return container.CreateDataSource<T>("Output " + v, it + v);
        }

        List<IPinInstance> selectedPins = new List<IPinInstance>();

        public void Evaluate()
        {
            for (int i = 0; i < outputCount.Value; i++)
            {
                // With index values [1, 0], output 0 receives input 1 and output 1 receives input
                // 0.
                outputs.Pins[i].Value = inputs.GetPin(indexes.Pins[i].Value).Value;
            }
        }

        private void Input_ValueChanged(object sender, EventArgs e)
        {
            inputs.Resize(inputCount.Value);
        }
        private void Output_ValueChanged(object sender, EventArgs e)
        {
            // Index pins and outputs are resized together, which keeps one index pin for each
            // output as Evaluate expects.
            indexes.Resize(outputCount.Value);
            outputs.Resize(outputCount.Value);
        }

        public void Dispose()
        {

        }

        public void PreEvaluate()
        {
            selectedPins.Clear();
            for (int i = 0; i < outputCount.Value; i++)
            {
                // The pins are rebuilt from the current indexes on each call, so the selection
                // follows index changes.
                selectedPins.Add((IPinInstance)inputs.GetPin(indexes.Pins[i].Value));
            }
        }

        public bool IsLazy(object pin)
        {
            for (int i = 0; i < indexes.Pins.Count; i++)
            {
                // Index pins are never lazy because their values are needed to pick which inputs
                // to read.
                if (indexes.Pins[i] == pin)
                    return false;
            }
            return true;
        }

        public bool NeedsUpdate(object pin)
        {
            for (int i = 0; i < selectedPins.Count; i++)
            {
                // The comparison is by reference, so only the exact pin objects chosen in
                // PreEvaluate count as needing an update.
                if (ReferenceEquals(pin, selectedPins[i]))
                    return true;
            }
            return false;
        }
    }
}
