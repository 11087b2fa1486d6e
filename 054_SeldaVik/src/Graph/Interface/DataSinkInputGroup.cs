/*
 * Manages a variable-length group of typed input pins. An integer node parameter, named after the
 * group plus " Count", controls the group; it starts at 2 and is limited to 2 through 1024. Every
 * change of that parameter resizes the pin list through the pin factory, and Value reads all the
 * pins into one shared array.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graph.Interface
{
    public class DataSinkInputGroup<T>
    {
        IDataPinFactory pinFactory;
        List<IDataSink<T>> inputPins = new List<IDataSink<T>>();
        INodeParameter<int> inputCount;

        private readonly string name;
        private readonly T defaultValue;

        /// <summary>
        /// Resize keeps this the same length as inputPins. Value fills and returns this same array
        /// on every read, so a caller holding it sees its contents overwritten by the next read.
        /// </summary>
        T[] values = new T[0];

        public int ElementCount
        {
            get
            {
                return inputCount.Value;
            }
        }

        public IDataSink<T> GetSink(int index)
        {
            return inputPins[index];
        }

        public T[] Value
        {
            get
            {
                for (int i = 0; i < inputPins.Count; i++)
                {
                    values[i] = inputPins[i].Value;
                }
                return values;
            }
        }

        public DataSinkInputGroup(INodeContainer container, IDataPinFactory pinFactory, T defaultValue, string name)
        {
            this.pinFactory = pinFactory;
            this.name = name;
            this.defaultValue = defaultValue;
            inputCount = container.CreateParameter<int>(name + " Count", 2).SetLimit(2, 1024);
            inputCount.ValueChanged += HandleValueChanged;
            // Builds the first two pins to match the parameter's default of 2.
            Resize(2);
            container.MarkPlusMinus(inputCount);
        }

        private void HandleValueChanged(object sender, EventArgs e)
        {
            Resize(inputCount.Value);
        }

        private void Resize(int newvalue)
        {
            if (newvalue == inputPins.Count)
            {
                return;
            }
            if (newvalue > inputPins.Count)// Add more inputs
            {
                // New pins are numbered on from the last one. Growing from 2 to 4 creates pins
                // named name + " 3" and name + " 4", and each is given defaultValue.
                for (int i1 = inputPins.Count; i1 < newvalue; i1++)
                {
                    var name = this.name + " " + (i1 + 1);
                    var newpin = pinFactory.CreateDataSink<T>(name, defaultValue);
                    inputPins.Add(newpin);
                }
            }
            else // Remove inputs
            {
                // Pins are removed from the end, so the remaining pins keep their names and
                // indexes. Each one is deleted through the factory before it leaves the list.
                while (!(newvalue == inputPins.Count))
                {
                    var pinInstance = inputPins[inputPins.Count - 1];
                    pinFactory.Delete(pinInstance);
                    inputPins.RemoveAt(inputPins.Count - 1);
                }
            }
            Array.Resize<T>(ref values, inputPins.Count);
        }
    }
}
