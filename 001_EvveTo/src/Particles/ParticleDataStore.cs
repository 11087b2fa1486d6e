/*
 * Creates every buffer in the constructor and keeps them in a dictionary keyed by single attribute
 * flags. A lookup by a flag that was not added, or by a combined flag value, throws
 * KeyNotFoundException; HasAttribute lets callers check first. Position, InitialPosition, Velocity
 * and Force are always created, and the rest depend on the properties' Enable switches. Dispose
 * releases every buffer and empties the store.
 */
using System;
using System.Collections.Generic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    /// <summary>
    /// One structured buffer per attribute the properties enable, each sized to ParticleCount.
    /// </summary>
    public class ParticleDataStore : IParticleDataStore, IDisposable
    {
        private readonly Dictionary<ParticleAttribute, DX11StructuredBuffer> buffers = new Dictionary<ParticleAttribute, DX11StructuredBuffer>();

        public ParticleDataStore(RenderDevice device, ParticleSystemProperties properties)
        {
            // Every buffer has the same element count, so particle i sits at index i in each of
            // them.
            int count = properties.ParticleCount;

            // Position keeps a counter: emitters append to it.
            this.Add(device, ParticleAttribute.Position, count, 12, eDxBufferMode.Counter);
            // Strides are in bytes per element: 12 holds three 32-bit values, 16 holds four, and 4
            // holds one.
            this.Add(device, ParticleAttribute.InitialPosition, count, 12);
            this.Add(device, ParticleAttribute.Velocity, count, 12);
            this.Add(device, ParticleAttribute.Force, count, 12);

            if (properties.EnableColor) { this.Add(device, ParticleAttribute.Color, count, 16); }
            if (properties.EnableAge) { this.Add(device, ParticleAttribute.Age, count, 4); }
            if (properties.EnableSize) { this.Add(device, ParticleAttribute.Size, count, 4); }
            if (properties.EnableNormals) { this.Add(device, ParticleAttribute.Normals, count, 12); }
            if (properties.EnableEmitterID) { this.Add(device, ParticleAttribute.EmitterID, count, 4); }
            if (properties.EnableCollisionData) { this.Add(device, ParticleAttribute.CollisionData, count, 16); }
            if (properties.EnableMiscID) { this.Add(device, ParticleAttribute.MiscID, count, 4); }
            // One switch creates all three rotation buffers together.
            if (properties.EnableRotation)
            {
                this.Add(device, ParticleAttribute.Rotation, count, 16);
                this.Add(device, ParticleAttribute.RotationVelocity, count, 12);
                this.Add(device, ParticleAttribute.RotationForce, count, 12);
            }
        }

        private void Add(RenderDevice device, ParticleAttribute attribute, int count, int stride, eDxBufferMode mode = eDxBufferMode.Default)
        {
            // Dictionary.Add throws on a repeated attribute, so each attribute gets exactly one
            // buffer.
            this.buffers.Add(attribute, DX11StructuredBuffer.CreateWriteable(device, count, stride, mode));
        }

        /// <summary>
        /// Lazily yields a new tuple per entry, in the dictionary's enumeration order, which is not
        /// guaranteed to be insertion order.
        /// </summary>
        public IEnumerable<Tuple<ParticleAttribute, DX11StructuredBuffer>> Buffers
        {
            get
            {
                foreach (var kv in this.buffers)
                {
                    yield return new Tuple<ParticleAttribute, DX11StructuredBuffer>(kv.Key, kv.Value);
                }
            }
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return this.buffers.ContainsKey(attribute);
        }

        public ShaderResourceView GetShaderView(ParticleAttribute attribute)
        {
            return this.buffers[attribute].ShaderView;
        }

        public UnorderedAccessView GetUnorderedView(ParticleAttribute attribute)
        {
            return this.buffers[attribute].UnorderedView;
        }

        public IDxUnorderedResource GetBuffer(ParticleAttribute attribute)
        {
            return this.buffers[attribute];
        }

        public void Dispose()
        {
            // Clearing after disposal makes later lookups throw rather than return disposed
            // buffers, and a repeated Dispose loops over nothing.
            foreach (var buffer in this.buffers.Values)
            {
                buffer.Dispose();
            }
            this.buffers.Clear();
        }
    }
}
