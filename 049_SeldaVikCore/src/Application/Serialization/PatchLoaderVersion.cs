/*
 * Named patch file format versions: 0.5 and the current 0.6.
 */
using System;

namespace SeldaVik.Core.Application.Serialization
{
    public class PatchLoaderVersion
    {
        public static readonly Version ZeroFive = new Version(0, 5);
        public static readonly Version Current = new Version(0, 6);
    }
}
