/*
 * Wraps a ShaderBuilder with an in-process cache. GetByteCode first scans earlier results for a
 * descriptor that IsEqual reports as matching and returns its bytecode. Only on a miss does it
 * compile through the wrapped builder and append the new pair. Nothing is persisted and entries
 * are never refreshed, so an edited shader keeps its old bytecode until Clear empties the list.
 */
using System;
using System.Collections.Generic;

using SeldaVik.Core.Graphics;

namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// Caches shaders in memory
    /// </summary>
    /// <remarks>
    /// This is not a final solution, only for initial testing
    /// </remarks>
    public class MemoryCachedShaderBuilder : IShaderByteCodeBuilder
    {
        private ShaderBuilder shaderBuilder;

        /// <summary>
        /// Descriptor and bytecode pairs in insertion order. Lookup is a linear scan, so its cost
        /// grows with the number of distinct descriptors built.
        /// </summary>
        List<ShaderCacheElement> descriptorList = new List<ShaderCacheElement>(32);

        public MemoryCachedShaderBuilder(ShaderBuilder shaderBuilder)
        {
            if (shaderBuilder is null) throw new ArgumentNullException(nameof(shaderBuilder));

            this.shaderBuilder = shaderBuilder;
        }

        public void Clear()
        {
            this.descriptorList.Clear();
        }

        public ShaderByteCode GetByteCode(ShaderDescriptor shaderDescriptor)
        {
            for (int i = 0; i < this.descriptorList.Count; i++)
            {
                if (this.descriptorList[i].descriptor.IsEqual(shaderDescriptor))
                {
                    return this.descriptorList[i].bytecode;
                }
            }

            // ShaderBuilder throws when compilation fails, and then nothing is added, so the next
            // request for the same descriptor compiles again.
            var byteCode = this.shaderBuilder.GetByteCode(shaderDescriptor);

            var shaderCacheElement = new ShaderCacheElement(shaderDescriptor, byteCode);

            this.descriptorList.Add(shaderCacheElement);


            return byteCode;
        }

        public string ResolveShaderPath(ShaderDescriptor shaderDescriptor)
        {
            return this.shaderBuilder.ResolveShaderPath(shaderDescriptor);
        }

        private class ShaderCacheElement
        {
            public readonly ShaderDescriptor descriptor;
            public readonly ShaderByteCode bytecode;

            public ShaderCacheElement(ShaderDescriptor descriptor, ShaderByteCode bytecode)
            {
                this.descriptor = descriptor;
                this.bytecode = bytecode;
            }
        }
    }
}
