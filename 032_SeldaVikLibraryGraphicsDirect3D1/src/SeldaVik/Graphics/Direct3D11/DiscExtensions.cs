/*
 * Declares a callback type that receives a DiscAppender, and a value struct carrying one disc's
 * per-instance parameters.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11
{
    public delegate void DiscAppenderDelegate(DiscAppender appender);
    /// <summary>
    /// C# structs use sequential layout by default, so these fields keep their declaration order in
    /// memory.
    /// </summary>
    public struct DiscDescriptor
    {
        public Vector3 Position;
        public float Scale;
        public Int32 ColorID;
        public float phase;
        public float cycles;
        public float innerradius;
        public float clipValue;
        public int resolution;
    }
}
