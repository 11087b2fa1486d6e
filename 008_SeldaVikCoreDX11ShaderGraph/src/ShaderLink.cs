/*
 * An edge of the shader graph that does not change after construction. It runs from one node's
 * output value to another node's input value and carries the swizzle that ShaderGraphBuilder
 * applies when passing the value.
 */
using System;

namespace SeldaVik.Core.DX11.ShaderGraph
{
    public sealed class ShaderLink
    {
        readonly ShaderOutputValue source;
        readonly ShaderInputValue sink;
        readonly Swizzle swizzle;


        public ShaderInputValue Sink
        {
            get { return sink; }
        }

        public ShaderOutputValue Source
        {
            get { return source; }
        }

        public Swizzle SwizzleSettings
        {
            get { return swizzle; }
        }

        /// <summary>
        /// The two-argument form uses a disabled swizzle, so the value is passed with plain
        /// PassValue.
        /// </summary>
        public ShaderLink(ShaderOutputValue source, ShaderInputValue sink) : this(source, sink, new Swizzle()) { }
        public ShaderLink(ShaderOutputValue source, ShaderInputValue sink, Swizzle swizzle)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (sink == null)
            {
                throw new ArgumentNullException("sink");
            }
            if (swizzle == null)
            {
                throw new ArgumentNullException("swizzle");
            }

            this.source = source;
            this.sink = sink;
            this.swizzle = swizzle;
        }
    }
}
