using System;

namespace SeldaVik.Core.D3DCompiler.Reflection
{
    /// <summary>
    /// Represnet a shader resource binding
    /// </summary>
    public sealed class ShaderResource
    {
        public readonly string Name;
        /// <summary>
        /// Type of resource
        /// </summary>
        public readonly ShaderResourceKind Kind;
        /// <summary>
        /// Bind point that should correspond to t# or u# in hlsl
        /// </summary>
        public readonly int BindPoint;
        /// <summary>
        /// Readable or writable
        /// </summary>
        public readonly ShaderResourceMode Mode;
        /// <summary>
        /// Stucture size or number of samples
        /// </summary>
        public readonly int StructureSize;

        public ShaderResource(string name, ShaderResourceKind kind, int bindPoint,ShaderResourceMode mode, int structureSize)
        {
            Name = name;
            Kind = kind;
            BindPoint = bindPoint;
            Mode = mode;
            StructureSize = structureSize;
        }
    }
}
