// Stand-in for FeralTic's named state collections (the FeralTic DX11 layer, see README.md): states
// of one kind made once on a device and looked up by name (or by a preset enum value's name).
using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public abstract class DX11StateCollection<T> : IDisposable where T : DeviceChild
    {
        private readonly Dictionary<string, T> states = new Dictionary<string, T>();

        protected DX11StateCollection(string enumName)
        {
            EnumName = enumName;
        }

        /// <summary>The name pins choosing among these states are registered under.</summary>
        public string EnumName { get; private set; }

        /// <summary>The names, in the order they were made.</summary>
        public string[] StateKeys { get { return states.Keys.ToArray(); } }

        /// <summary>An unknown name throws KeyNotFoundException.</summary>
        public T GetState(string name)
        {
            T state;
            if (!states.TryGetValue(name, out state))
                throw new KeyNotFoundException("No " + EnumName + " named " + name);
            return state;
        }

        /// <summary>The state named as the preset value is.</summary>
        public T GetState(Enum preset)
        {
            return GetState(preset.ToString());
        }

        protected T Add(string name, T state)
        {
            states[name] = state;
            return state;
        }

        public void Dispose()
        {
            foreach (var state in states.Values)
                state.Dispose();
            states.Clear();
        }
    }
}
