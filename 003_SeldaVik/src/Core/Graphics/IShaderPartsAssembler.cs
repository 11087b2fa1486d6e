/*
 * Declares one method that merges shader parts under a host descriptor into byte code.
 */
using System;

namespace SeldaVik.Core.Graphics
{
    public interface IShaderPartsAssembler
    {
        ShaderByteCode Assemble(Guid uniqueId, ShaderDescriptor hostDescriptor, params IShaderPart[] shaderParts);
    }
}
