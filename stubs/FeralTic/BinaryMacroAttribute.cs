// Stand-in for FeralTic's BinaryMacroAttribute (the FeralTic DX11 layer, see README.md): names the
// shader macro that a flag of an enum turns on (FlagToMacros defines it as NAME=1 when the flag is set).
using System;

namespace FeralTic
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class BinaryMacroAttribute : Attribute
    {
        public BinaryMacroAttribute(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
