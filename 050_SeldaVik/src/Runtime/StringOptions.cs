using System;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Optional pin metadata listing the choices of a string parameter, each a label (Item1) and
    /// a value (Item2). The selector is called every time the choices are requested.
    /// </summary>
    public class StringOptions
    {
        public Func<Tuple<string, string>[]> ChoicesSelector { get; }

        public StringOptions(Func<Tuple<string, string>[]> choicesSelector)
        {
            this.ChoicesSelector = choicesSelector;
        }
    }
}
