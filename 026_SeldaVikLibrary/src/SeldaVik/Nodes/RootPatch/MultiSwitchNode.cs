/*
 * Routes values from a variable set of inputs to a variable set of outputs, where each output
 * picks its source input through its own index pin. AssignContainer must run before anything else.
 * It creates the Input Count and Output Count parameters, limited to 2 to 20, builds the three pin
 * groups, and keeps them sized through the parameters' change events. As a lazy evaluator,
 * PreEvaluate records which inputs the current indexes select, and IsLazy exempts only the index
 * pins. NeedsUpdate reports only the selected inputs, and Evaluate copies each selected input's
 * value to its output.
 */
#region usings
using System;
using System.Collections.Generic;

using SeldaVik.Core;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Attributes;
#endregion usings

namespace SeldaVik.Nodes.RootPatch
{
	#region PluginInfo
	[RootPatchNode(Name = "MultiSwitch",
	               Category = "Generic",
	               SystemName = "flt.root.generic.multiswitch")]
	[OpenGeneric]
	#endregion PluginInfo
	public class MultiSwitchNode <T>: IRootNodeInstance, ILazyEvaluator
    {
        INodeParameter<int> inputCount;
        INodeParameter<int> outputCount;

        /// <summary>
        /// One index pin per output: index pin i chooses the input for output i.
        /// </summary>
        PinGroup<IDataSink<int>> indexes;

        PinGroup<IDataSink<T>> inputs;

        PinGroup<IDataSource<T>> outputs;

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            inputCount = this.container.CreateParameter<int>("Input Count", 2).SetLimit(2,20);
            inputCount.ValueChanged += Input_ValueChanged;
            container.MarkPlusMinus(inputCount);

			outputCount = this.container.CreateParameter<int>("Output Count", 2).SetLimit(2,20);
			outputCount.ValueChanged += Output_ValueChanged;

            inputs  = new PinGroup<IDataSink<T>>(container.PinFactory, CreateInputPin);
            indexes  = new PinGroup<IDataSink<int>>(container.PinFactory, CreateIndexPin);
			outputs = new PinGroup<IDataSource<T>>(container.PinFactory, CreateOutputPin);

            inputs.Resize(inputCount.Value);
            indexes.Resize(outputCount.Value);
			outputs.Resize(outputCount.Value);
        }

        IDataSink<int> CreateIndexPin(int i)
        {
            // Index pins default to 0, so a newly added output starts by copying input 0.
            return container.CreateDataSink<int>("Index " + i, 0, i);
        }

        IDataSink<T> CreateInputPin(int i)
        {
            int offset = 10000;
            return container.CreateDataSink<T>("Input " + i, offset +  i);
        }

        IDataSource<T> CreateOutputPin(int i)
        {
            int offset = 100000;
            return container.CreateDataSource<T>("Output " + i, offset +  i);
        }

        public void Evaluate()
        {
            for (int i = 0; i < outputCount.Value; i++)
            {
                // With indexes [1, 0] and inputs A and B, output 0 gets B and output 1 gets A; one
                // input may feed several outputs.
                outputs.Pins[i].Value =  inputs.GetPin(indexes.Pins[i].Value).Value;
            }
        }


        void Input_ValueChanged(object sender, EventArgs e)
        {
            inputs.Resize(inputCount.Value);
        }

        void Output_ValueChanged(object sender, EventArgs e)
        {
            // Index and output groups are resized as a pair so that Evaluate and PreEvaluate can
            // address both with the same i.
            indexes.Resize(outputCount.Value);
            outputs.Resize(outputCount.Value);
        }

        #region IDisposable Members

        /// <summary>
        /// Deletes occupied resources of this instance.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion IDisposable Members

        #region ILazy members

        /// <summary>
        /// PreEvaluate fills this list and NeedsUpdate reads it. An input chosen by several outputs
        /// appears more than once, which is harmless because NeedsUpdate stops at the first match.
        /// </summary>
        List<IPinInstance> selectedPins = new List<IPinInstance>();

        public void PreEvaluate()
        {
            selectedPins.Clear();

            for (int i = 0; i < outputCount.Value; i++)
            {
                // The pin is stored as IPinInstance so that NeedsUpdate can compare it by
                // reference against the pin object it is given.
                selectedPins.Add((IPinInstance)inputs.GetPin(indexes.Pins[i].Value));
            }
        }

        /// <summary>
        /// Index pins are never lazy, because their values decide which inputs matter; any other
        /// pin is reported lazy.
        /// </summary>
        public bool IsLazy(object pin)
        {
            for (int i = 0; i < indexes.Pins.Count; i++)
            {
                IDataSink<int> indexPin = indexes.Pins[i];

                if((object)indexPin == pin) return false;
            }

            return true;
        }

        /// <summary>
        /// Only inputs currently chosen by some index need updating; an input no output points to
        /// is skipped.
        /// </summary>
        public bool NeedsUpdate(object pin)
        {

            for (int i = 0; i < selectedPins.Count; i++)
            {
                if(pin == (object)selectedPins[i])
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region INodeInstance Members
        IRootNodeContainer container;
        #endregion
    }
}
