/*
 * Writes a graph sink's current value into an unmanaged dynamic constant buffer at a fixed
 * location. Either the value is written directly, or it is first passed through a converter. The
 * location and buffer are fixed at construction, and WritePart reads the sink afresh on each call.
 */
using SeldaVik.Core;
using System;
namespace SeldaVik.Graphics.Direct3D11.Effects {
    public class ConstantBufferProperty<T> : IConstantBufferProperty where T : struct {
        private readonly IDataSink<T> input;
        private readonly UnmanagedDynamicConstantBuffer buffer;
        private readonly int location;
        public ConstantBufferProperty(IDataSink<T> input, UnmanagedDynamicConstantBuffer buffer, int location) {
            this.buffer = buffer;
            this.location = location;
            this.input = input;
        }
        public void WritePart() {
            // The value is copied to a local so it can be passed by ref to Write.
            var data = input.Value;
            buffer.Write(location, ref data);
        }
    }
    public class ConstantBufferPropertyWithConverter<TPin, TData> : IConstantBufferProperty where TPin : struct where TData : struct {
        private readonly IDataSink<TPin> input;
        private readonly UnmanagedDynamicConstantBuffer buffer;
        private readonly int location;
        private readonly Func<TPin, TData> converter;
        public ConstantBufferPropertyWithConverter(IDataSink<TPin> input, Func<TPin, TData> converter, UnmanagedDynamicConstantBuffer buffer, int location) {
            this.buffer = buffer;
            this.location = location;
            this.input = input;
            this.converter = converter;
        }
        public void WritePart() {
            // The converter runs on every WritePart call, and its result, not the pin value,
            // determines what is written at the location.
            var data = converter(input.Value);
            buffer.Write(location, ref data);
        }
    }
}
