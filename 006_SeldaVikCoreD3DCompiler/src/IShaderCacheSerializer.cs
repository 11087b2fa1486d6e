/*
 * Contract for turning a list of cached shader records into a string and back.
 */
using System.Collections.Generic;

namespace SeldaVik.Core.D3DCompiler
{
    public interface IShaderCacheSerializer
    {
        string Serialize(List<VFSCachedShaderBuilder.ShaderCacheDTO> cache);
        List<VFSCachedShaderBuilder.ShaderCacheDTO> Deserialize(string data);
    }
}
