using SeldaVik.API;
using SeldaVik.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// A pin group is a helper class to provide an array of pins of a certain type.
    /// It supports resizing and will call the pin factory with a a creator function.
    /// The resize function will add or destroy pins as necessary.
    /// </summary>
    /// <typeparam name="T">A pin type</typeparam>
    public class PinGroup<T>
    {
        private readonly IPinFactory pinFactory;
        private readonly Func<int, T> createPinFunc;
        private List<T> pins;

        public IReadOnlyList<T> Pins { get { return pins; } }

        public T GetPin(int index)
        {
            // The index is passed through InfiniteModIndexer along with the current pin count.
            return pins[Utilities.InfiniteModIndexer(index,pins.Count)];
        }

        public PinGroup(IPinFactory pinFactory, Func<int, T> createPinFunc)
        {
            if (pinFactory == null) throw new ArgumentNullException("pinfactory");
            if (createPinFunc == null) throw new ArgumentNullException("createPinFunc");
            this.pinFactory = pinFactory;
            this.createPinFunc = createPinFunc;
            pins = new List<T>();
        }

        public void Resize(int newValue)
        {
            // Zero is allowed and removes every pin.
            if (newValue < 0) throw new ArgumentOutOfRangeException("newValue", "Muse be greater or equal than zero");
            if (newValue == pins.Count)
            {
                //The slice is the same size as it was last update.
                //We can do nothing.
                return;
            }
            else if (newValue > pins.Count)
            {
                //There are more slices now than last update. We need to create more.
                for (int i = pins.Count; i < newValue; i++)
                {
                    // createPinFunc receives a 1-based index: the first pin gets 1, the third gets
                    // 3.
                    int index = i + 1;
                    var newPin = createPinFunc(index);
                    pins.Add(newPin);
                }
            }
            else
            {
                //Fewer slices than last update. Destroy some.
                while (newValue != pins.Count)
                {
                    // Removes from the end, so the surviving pins keep their indices. T must cast
                    // to IPinInstance here, or the cast throws.
                    var pinInstance = (IPinInstance)pins[pins.Count - 1];
                    // The pin is deleted through the factory before it leaves the list.
                    pinFactory.DeletePin(pinInstance);
                    pins.RemoveAt(pins.Count - 1);
                }
            }
        }
    }
}
