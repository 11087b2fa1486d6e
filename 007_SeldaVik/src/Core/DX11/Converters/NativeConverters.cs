/*
 * Lets the host turn plain arrays of float, int, Vector2, Vector3, Vector4, Color4 or Matrix into
 * a DX11StructuredBuffer that shaders can read. Each factory answers CanConvert for exactly one
 * array type and hands out a private converter bound to its device and context. A converter owns
 * one dynamic buffer for its whole life: each Convert call uploads the array into it, reusing the
 * buffer while the length stays the same and rebuilding it when the length changes, so the caller
 * gets the same object back call after call and leaves its disposal to the converter.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;

namespace SeldaVik.Core.DX11.Converters
{
    #region Float Array To Buffer

    /// <summary>
    /// Matches float[] to DX11StructuredBuffer; the device and context it receives are passed on to
    /// every converter it creates.
    /// </summary>
    public class FloatArrayToBufferConverterFactory : ITypeConverterFactory
    {
        /// <summary>
        /// Holds the upload state for one conversion target; each instance creates its own buffer,
        /// so separate converters do not share one.
        /// </summary>
        private class FloatArrayToBufferConverter : ITypeConverter
        {
            /// <summary>
            /// Null until the first non-empty array arrives; afterwards its ElementCount matches
            /// the length of the last array written.
            /// </summary>
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public FloatArrayToBufferConverter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            /// <summary>
            /// Returns the owned buffer filled with the array contents, or null when there is
            /// nothing to upload. A non-null input that is not a float[] fails at the cast with
            /// InvalidCastException.
            /// </summary>
            public object Convert(object from)
            {
                if (from == null)
                    return null;

                var data = ((float[])from);
               
                // An empty array yields null without touching the buffer, so an earlier buffer
                // survives and is reused if the next array has its old length.
                if (data.Length == 0)
                    return null;
                
                // Length change: for example 10 floats then 12 floats disposes the 10 element
                // buffer here and creates a 12 element one below; 10 then 10 skips both steps.
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                // Reached on the first call or right after a resize; the new buffer holds exactly
                // data.Length elements, one float each.
                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<float>(device, data.Length);
                }

                // The write happens on every call, even when the buffer was just created, so the
                // contents mirror the latest array.
                buffer.WriteData(context, data);
                // The same buffer instance comes back each time until the length changes, so
                // callers must not dispose it themselves.
                return buffer;
            }

            #region IDisposable

            /// <summary>
            /// Returns true unconditionally, since every Convert uploads the whole array again.
            /// </summary>
            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            /// <summary>
            /// Releases the buffer left by the last Convert; a converter that only ever saw null or
            /// empty input has nothing to free.
            /// </summary>
            public void Dispose()
            {
                if (buffer != null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public FloatArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        /// <summary>
        /// Exact type equality: only float[] to DX11StructuredBuffer matches, so a double[] source
        /// or a buffer subtype as target is rejected.
        /// </summary>
        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof(float[])) && (to == typeof(DX11StructuredBuffer));
        }
        /// <summary>
        /// Ignores both types and always builds a float converter, so callers must check CanConvert
        /// first; each call returns a fresh converter with its own buffer.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new FloatArrayToBufferConverter(device, context);
        }

        #endregion
    }

    #endregion Float Array To Buffer

    #region Vector3 Array To Buffer

    /// <summary>
    /// Same scheme as the float factory for Vector3[], with one Vector3 per buffer element, so 100
    /// vectors give a 100 element buffer, not 300.
    /// </summary>
    public class Vector3ArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class Vector3ArrayToBufferConverter : ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public Vector3ArrayToBufferConverter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                

                var data = ((Vector3[])from);
                if (data.Length == 0)
                    return null;
                

                // Compares element counts, not byte sizes: swapping 50 vectors for another 50
                // rewrites the existing buffer in place.
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<Vector3>(device, data.Length);
                }

                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            public void Dispose()
            {
                if (buffer != null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public Vector3ArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            // Only Vector3[] arrays pass; each element type has its own factory in this file.
            return (from == typeof(Vector3[])) && (to == typeof(DX11StructuredBuffer));
        }
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Vector3ArrayToBufferConverter(device, context);
        }

        #endregion
    }

    #endregion Vector3 Array To Buffer

    #region Vector4 Array To Buffer
    /// <summary>
    /// Converts Vector4[] the same way; each element is four floats, so 8 vectors fill an 8 element
    /// buffer.
    /// </summary>
    public class Vector4ArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class Vector4ArrayToBufferConverter:ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public Vector4ArrayToBufferConverter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                

                // A non-null object of another array type throws at this cast rather than
                // returning null.
                var data = ((Vector4[])from);
                if (data.Length == 0)
                    return null;
                
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<Vector4>(device, data.Length);
                }

                // Writes the full array each call; there is no partial update when only some
                // entries changed.
                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            public void Dispose()
            {
                if (buffer!=null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public Vector4ArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof(Vector4[])) && (to == typeof(DX11StructuredBuffer));
        }
        /// <summary>
        /// The from and to arguments are not consulted.
        /// </summary>
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Vector4ArrayToBufferConverter(device, context);
        }

        #endregion
    }
    #endregion Vector4 Array To Buffer

    #region Color4 Array To Buffer
    /// <summary>
    /// Handles Color4[]; its nested converter is simply named Converter, as is the int one, which
    /// compiles because each is private to its own factory.
    /// </summary>
    public class Color4ArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class Converter : ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public Converter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                

                var data = ((Color4[])from);
                if (data.Length == 0)
                    return null;
               
                // A color array that grows from 3 to 4 entries discards the 3 element buffer here.
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<Color4>(device, data.Length);
                }

                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            public void Dispose()
            {
                if (buffer != null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public Color4ArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof(Color4[])) && (to == typeof(DX11StructuredBuffer));
        }
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            // Each call yields an independent converter, so inputs converted through separate
            // converters end up in separate buffers.
            return new Converter(device, context);
        }

        #endregion
    }
    #endregion

    #region Vector2 Array To Buffer

    /// <summary>
    /// Vector2[] variant with two floats per element, so 4 vectors become a 4 element buffer.
    /// </summary>
    public class Vector2ArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class Vector2ArrayToBufferConverter:ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public Vector2ArrayToBufferConverter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                

                var data = ((Vector2[])from);
                
                // Empty input returns null here before any buffer is created or resized.
                if (data.Length == 0)
                    return null;
                
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<Vector2>(device, data.Length);
                }

                // Uploads through the context passed to the factory, which every converter from
                // that factory shares.
                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            /// <summary>
            /// Frees the last allocated buffer, if Convert ever created one.
            /// </summary>
            public void Dispose()
            {
                if (buffer!=null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public Vector2ArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof(Vector2[])) && (to == typeof(DX11StructuredBuffer));
        }
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Vector2ArrayToBufferConverter(device, context);
        }

        #endregion
    }

    #endregion Vector2 Array To Buffer
    
    #region Matrix Array To Buffer

    /// <summary>
    /// Matrix[] variant; each element is a whole 4x4 matrix of 16 floats, so 3 matrices make a 3
    /// element buffer.
    /// </summary>
    public class MatrixArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class MatrixArrayToBufferConverter : ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public MatrixArrayToBufferConverter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                


                var data = ((Matrix[])from);
                if (data.Length == 0)
                    return null;
                
                // Resizing follows the matrix count: 3 matrices then 5 rebuilds the buffer, 5 then
                // 5 reuses it.
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<Matrix>(device, data.Length);
                }

                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            public void Dispose()
            {
                if (buffer != null)
                    buffer.Dispose();
            }
            #endregion
        }
        private readonly RenderDevice device;
        private readonly RenderContext context;

        public MatrixArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            return (from == typeof(Matrix[])) && (to == typeof(DX11StructuredBuffer));
        }
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new MatrixArrayToBufferConverter(device, context);
        }

        #endregion
    }

    #endregion Matrix Array To Buffer

    #region Int Array To Buffer

    /// <summary>
    /// int[] variant; each element is one 32 bit integer, so 6 ints give a 6 element buffer.
    /// </summary>
    public class IntArrayToBufferConverterFactory : ITypeConverterFactory
    {
        private class Converter : ITypeConverter
        {
            private DX11StructuredBuffer buffer;
            private readonly RenderDevice device;
            private readonly RenderContext context;

            public Converter(RenderDevice device, RenderContext context)
            {
                this.device = device;
                this.context = context;
            }

            public object Convert(object from)
            {
                if (from == null)
                    return null;
                
                var data = ((int[]) from);
                if (data.Length == 0)
                    return null;
                
                if ((buffer != null) && (buffer.ElementCount != data.Length))
                {
                    buffer.Dispose();
                    buffer = null;
                }

                if (buffer == null)
                {
                    buffer = DX11StructuredBuffer.CreateDynamic<int>(device, data.Length);
                }

                // Rewrites every element each call, reusing the buffer while the length holds.
                buffer.WriteData(context, data);
                return buffer;
            }

            #region IDisposable

            public bool Warning
            {
                get { return true; }
            }

            public string WarnMessage
            {
                get { return "Implicitly converting array to buffer, possible loss of performance"; }
            }


            public void Dispose()
            {
                if (buffer != null)
                    buffer.Dispose();
            }

            #endregion
        }

        private readonly RenderDevice device;
        private readonly RenderContext context;

        public IntArrayToBufferConverterFactory(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        #region ITypPropertyConverterFactory Members

        public bool CanConvert(Type from, Type to)
        {
            // Only int[] matches, not other integer array types.
            return (from == typeof(int[])) && (to == typeof(DX11StructuredBuffer));
        }
        public ITypeConverter CreateConverter(Type from, Type to)
        {
            return new Converter(device, context);
        }

        #endregion
    }

    #endregion Int Array To Buffer
    
}
