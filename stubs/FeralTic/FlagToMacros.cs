// Stand-in for FeralTic's FlagToMacros (the FeralTic DX11 layer, see README.md): the set flags of
// an enum value as shader macros, one "NAME=1" define a set flag (NAME from its BinaryMacro
// attribute, else the flag's own name).
using System;
using System.Collections.Generic;
using SharpDX.Direct3D;

namespace FeralTic
{
    public static class FlagToMacros
    {
        public static ShaderMacro[] GetMacros<TEnum>(Enum flags)
        {
            var macros = new List<ShaderMacro>();
            foreach (Enum flag in Enum.GetValues(typeof(TEnum)))
            {
                if (Convert.ToInt64(flag) != 0 && flags.HasFlag(flag))
                {
                    var field = typeof(TEnum).GetField(flag.ToString());
                    var attribute = (BinaryMacroAttribute)Attribute.GetCustomAttribute(field, typeof(BinaryMacroAttribute));
                    macros.Add(new ShaderMacro(attribute != null ? attribute.Name : flag.ToString(), "1"));
                }
            }
            return macros.ToArray();
        }
    }
}
