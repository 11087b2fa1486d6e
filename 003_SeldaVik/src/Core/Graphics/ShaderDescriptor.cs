/*
 * Identifies one shader build by source path, byte-code kind, entry point and an ordered macro
 * list. The constructor takes its own copy of the macros, IsEqual compares all four parts, and
 * WithMacros returns a new descriptor rather than changing this one.
 */
using SharpDX.Direct3D;
using System.Linq;

namespace SeldaVik.Core.Graphics
{
    public sealed class ShaderDescriptor
    {
        public readonly string Path;
        public readonly ShaderByteCodeType ShaderType;
        public readonly string EntryPoint;
        public readonly ShaderMacro[] Defines;
        
        public ShaderDescriptor(string path,
                                ShaderByteCodeType shaderType,
                                string entryPoint,
                                ShaderMacro[] defines)
        {
            // A null list becomes empty, so Defines is never null after construction.
            if (defines == null)
                defines = new ShaderMacro[0];

            Path = path;
            ShaderType = shaderType;
            EntryPoint = entryPoint;
            // ToArray copies, so later edits to the caller's array do not reach this descriptor.
            Defines = defines.ToArray();
        }

        public ShaderDescriptor(string path,
                                ShaderByteCodeType shaderType,
                                string entryPoint)
            : this(path, shaderType, entryPoint, new ShaderMacro[0]) { }

        public bool HasDefines
            => Defines != null && Defines.Length > 0;

        /// <summary>
        /// other must not be null. Macros are compared in order, so [A, B] and [B, A] are not
        /// equal.
        /// </summary>
        public bool IsEqual(ShaderDescriptor other)
        {
            if (ShaderType != other.ShaderType)
                return false;

            if (EntryPoint != other.EntryPoint)
                return false;

            if (Path != other.Path)
                return false;

            // Two descriptors with no macros are equal once the other three parts match.
            if (!HasDefines && !other.HasDefines)
                return true;

            if (Defines.Length != other.Defines.Length)
                return false;

            for (int i = 0; i < Defines.Length; i++)
            {
                if (Defines[i] != other.Defines[i])
                    return false;
            }

            return true;
        }

        public ShaderDescriptor WithMacros(params ShaderMacro[] additionialMacros)
        {
            // New macros go after the existing ones with no duplicate check: Defines [A] plus
            // WithMacros(B) gives [A, B], while this descriptor still holds [A].
            var macros = Defines.Concat(additionialMacros).ToArray();
            return new ShaderDescriptor(Path, ShaderType, EntryPoint, macros);
        }
    }
}
