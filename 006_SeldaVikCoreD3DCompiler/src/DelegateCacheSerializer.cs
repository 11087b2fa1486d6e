/*
 * Adapts a pair of caller-supplied functions to the IShaderCacheSerializer contract, so whoever
 * builds it chooses how a list of shader cache records becomes text and back. Each method passes
 * its argument straight to the matching function and returns that function's result.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler
{
    /// <summary>
    /// A delegate based serializer.
    /// </summary>
    public sealed class DelegateCacheSerializer : IShaderCacheSerializer
    {
        private readonly Func<List<VFSCachedShaderBuilder.ShaderCacheDTO>, string> serializeAction;
        private readonly Func<string, List<VFSCachedShaderBuilder.ShaderCacheDTO>> deserializeAction;

        /// <summary>
        /// Both functions are required. A null for either throws here, so Serialize and Deserialize
        /// never check for them.
        /// </summary>
        public DelegateCacheSerializer(Func<List<VFSCachedShaderBuilder.ShaderCacheDTO>, string> serializeAction, Func<string, List<VFSCachedShaderBuilder.ShaderCacheDTO>> deserializeAction)
        {
            if (serializeAction is null) throw new ArgumentNullException(nameof(serializeAction));
            if (deserializeAction is null) throw new ArgumentNullException(nameof(deserializeAction));

            this.serializeAction = serializeAction;
            this.deserializeAction = deserializeAction;

        }

        public List<VFSCachedShaderBuilder.ShaderCacheDTO> Deserialize(string data)
        {
            return this.deserializeAction.Invoke(data);
        }

        public string Serialize(List<VFSCachedShaderBuilder.ShaderCacheDTO> cache)
        {
            return this.serializeAction.Invoke(cache);
        }
    }
}
