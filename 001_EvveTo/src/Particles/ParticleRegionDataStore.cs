/*
 * Presents part of existing structured buffers as a particle data store of its own. For each
 * attribute buffer it is given, the constructor wraps the buffer in a DX11StructuredBufferRegion
 * built from StartOffset and EndOffset, and all views are served from those regions. Lookups for
 * an attribute that was not supplied throw KeyNotFoundException from the dictionary, so
 * HasAttribute should be checked first.
 */
using System;
using System.Collections.Generic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using DxDevice = FeralTic.DX11.DxDevice;

namespace EvveTo.Particles
{
    public class ParticleRegionDataStore : IParticleDataStore
    {
        private readonly Dictionary<ParticleAttribute, DX11StructuredBufferRegion> attributeBuffers;
        public int StartOffset { get; private set; }
        public int ElementCount { get; private set; }
        
        internal ParticleRegionDataStore(DxDevice device,
                                   IEnumerable<Tuple<ParticleAttribute,DX11StructuredBuffer>> buffers, 
                                   int StartOffset,
                                   int EndOffset)
        {
            this.StartOffset = StartOffset;
            this.ElementCount = EndOffset ;
            
            attributeBuffers = new Dictionary<ParticleAttribute, DX11StructuredBufferRegion>();
            foreach (var buffer in buffers)
            {
                // Dictionary.Add throws ArgumentException if the same attribute appears twice in
                // buffers.
                attributeBuffers.Add(buffer.Item1,
                    new DX11StructuredBufferRegion(device, buffer.Item2, StartOffset, EndOffset));
            }
        }

        public ShaderResourceView GetShaderView(ParticleAttribute attribute)
        {
            return attributeBuffers[attribute].ShaderView;
        }

        public UnorderedAccessView GetUnorderedView(ParticleAttribute attribute)
        {
            return attributeBuffers[attribute].UnorderedView;
        }

        public IDxUnorderedResource GetBuffer(ParticleAttribute attribute)
        {
            return attributeBuffers[attribute];
        }

        /// <summary>
        /// Disposes each region wrapper created in the constructor.
        /// </summary>
        public void Dispose()
        {
            foreach (var buffer in attributeBuffers.Values)
            {
                buffer.Dispose();
            }
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return attributeBuffers.ContainsKey(attribute);
        }
    }
}
