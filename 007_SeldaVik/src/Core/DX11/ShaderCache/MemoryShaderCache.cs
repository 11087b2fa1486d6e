/*
 * Keeps compiled shader bytecode in memory for the life of the instance, pairing each entry with
 * the descriptor it was compiled from. Lookups walk the list in order and compare descriptors with
 * ShaderDescriptor.IsEqual, returning the first match.
 */
using SharpDX.D3DCompiler;
using System.Collections.Generic;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public class MemoryShaderCache : IShaderCache
    {
        private class CacheElement
        {
            private ShaderDescriptor descriptor;
            private ShaderBytecode byteCode;

            public ShaderBytecode ByteCode
            {
                get { return byteCode; }
            }

            public ShaderDescriptor Descriptor
            {
                get { return descriptor; }
            }

            public CacheElement(ShaderDescriptor descriptor, ShaderBytecode byteCode)
            {
                this.descriptor = descriptor;
                this.byteCode = byteCode;
            }
        }
        List<CacheElement> cache = new List<CacheElement>();

        /// <summary>
        /// Appends without checking for an existing equal descriptor; if equal descriptors are
        /// registered, TryGetByteCode returns the earliest one.
        /// </summary>
        public void Register(ShaderDescriptor element, ShaderBytecode byteCode)
        {
            this.cache.Add(new CacheElement(element, byteCode));
        }

        /// <summary>
        /// Returns false with null bytecode when nothing matches, including when the cache is
        /// empty.
        /// </summary>
        public bool TryGetByteCode(ShaderDescriptor element, out ShaderBytecode byteCode)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                if (cache[i].Descriptor.IsEqual(element) == true)
                {
                    byteCode = cache[i].ByteCode;
                    return true;
                }
            }
            byteCode = null;
            return false;
        }
    }
}
