/*
 * Helpers shared by the shader builders. One compares macro arrays without regard to order, and
 * one maps a shader type to its shader model 5.0 compiler profile. Two compile a ShaderDescriptor,
 * reading the source either through a Zio file system or from the host file system. Both compile
 * paths use the same flags and pick the overload with or without an entry point by shader type.
 */
using System;

using SeldaVik.Core.Graphics;
using SeldaVik.Core.Serialization;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;

using Zio;
using Zio.FileSystems;

namespace SeldaVik.Core.D3DCompiler
{
    public static class Utilities
    {
        /// <summary>
        /// True when the lengths match and each macro of the first array occurs somewhere in the
        /// second, by ShaderMacro equality. Order is ignored, so [A,B] matches [B,A]. Only
        /// membership is checked, so [A,A] against [A,B] is also true. Two empty arrays are
        /// identical, and a null for either array throws.
        /// </summary>
        public static bool AreMacrosIdentical(ShaderMacro[] macros1, ShaderMacro[] macros2)
        {
            if (macros1 is null) throw new ArgumentNullException(nameof(macros1));
            if (macros2 is null) throw new ArgumentNullException(nameof(macros2));

            if (macros1.Length != macros2.Length)
            {
                return false;
            }

            if (macros1.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < macros1.Length; i++)
            {
                bool found = false;

                for (int j = 0; j < macros2.Length; j++)
                {
                    if (macros1[i] == macros2[j])
                    {
                        found = true;

                        break;
                    }
                }

                if (!found)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each shader type to its shader model 5.0 target; for example, PixelShader gives
        /// "ps_5_0". Any other value throws ArgumentException.
        /// </summary>
        public static string GetProfile(this ShaderByteCodeType shaderByteCodeType)
        {
            switch (shaderByteCodeType)
            {
                case ShaderByteCodeType.VertexShader:
                    return "vs_5_0";

                case ShaderByteCodeType.DomainShader:
                    return "ds_5_0";

                case ShaderByteCodeType.HullShader:
                    return "hs_5_0";

                case ShaderByteCodeType.GeometryShader:
                    return "gs_5_0";

                case ShaderByteCodeType.PixelShader:
                    return "ps_5_0";

                case ShaderByteCodeType.Effect:
                    return "fx_5_0";

                case ShaderByteCodeType.Library:
                    return "lib_5_0";

                case ShaderByteCodeType.ComputeShader:
                    return "cs_5_0";

                default:
                    throw new ArgumentException("This is not a valid shader type", nameof(shaderByteCodeType));
            }
        }

        public static CompilationResult Compile(this ShaderDescriptor descriptor, IFileSystem fileSystem, Include includeHandler = null)
        {
            var source = fileSystem.ReadAllText(descriptor.Path);

            // Every compile here packs matrices row-major, and CompileFromSource uses the same
            // flag, so both paths give matching constant layouts.
            var flags = ShaderFlags.PackMatrixRowMajor;

            // Effect and library profiles compile the whole file, so the entry point is not passed
            // for them.
            if (descriptor.ShaderType == ShaderByteCodeType.Library || descriptor.ShaderType == ShaderByteCodeType.Effect)
            {
                return ShaderBytecode.Compile(source, descriptor.ShaderType.GetProfile(), flags, EffectFlags.None, descriptor.Defines, includeHandler);
            }

            return ShaderBytecode.Compile(source, descriptor.EntryPoint, descriptor.ShaderType.GetProfile(), flags, EffectFlags.None, descriptor.Defines, includeHandler);
        }

        public static CompilationResult CompileFromSource(this ShaderDescriptor descriptor, Include includeHandler = null)
        {
            // Unlike Compile, this reads descriptor.Path from the host file system, so it must be
            // an operating system path.
            var source = System.IO.File.ReadAllText(descriptor.Path);

            var flags = ShaderFlags.PackMatrixRowMajor;

            if (descriptor.ShaderType == ShaderByteCodeType.Library || descriptor.ShaderType == ShaderByteCodeType.Effect)
            {
                return ShaderBytecode.Compile(source, descriptor.ShaderType.GetProfile(), flags, EffectFlags.None, descriptor.Defines, includeHandler);
            }

            return ShaderBytecode.Compile(source, descriptor.EntryPoint, descriptor.ShaderType.GetProfile(), flags, EffectFlags.None, descriptor.Defines, includeHandler);
        }
    }
}
