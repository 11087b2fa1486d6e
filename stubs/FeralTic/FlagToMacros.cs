// Stand-in for FeralTic's FlagToMacros (the FeralTic DX11 layer, see README.md): the set flags of
// an enum value as shader macros, one "NAME=1" define a set flag.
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
                    macros.Add(new ShaderMacro(flag.ToString(), "1"));
                }
            }
            return macros.ToArray();
        }
    }
}
