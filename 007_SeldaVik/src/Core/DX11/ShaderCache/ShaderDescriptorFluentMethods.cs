/*
 * Builds modified copies of a ShaderDescriptor without changing the original. Each method
 * constructs a new descriptor that keeps every field except the one being replaced or extended.
 */
using FeralTic.DX11;
using SharpDX.Direct3D;
using System.Linq;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public static class ShaderDescriptorFluentMethods
    {
        public static ShaderDescriptor NewEntryPoint(this ShaderDescriptor descriptor, string newEntryPoint)
        {
            return new ShaderDescriptor(descriptor.Path,
                descriptor.Profile,
                newEntryPoint,
                descriptor.Defines.ToArray());
        }
        /// <summary>
        /// New defines are appended after the existing ones. For example, a descriptor with [A]
        /// given B and C ends up with [A, B, C].
        /// </summary>
        public static ShaderDescriptor AddDefines(this ShaderDescriptor descriptor, params ShaderMacro[] defines)
        {
            return new ShaderDescriptor(descriptor.Path,
                descriptor.Profile,
                descriptor.EntryPoint,
                descriptor.Defines.Concat(defines).ToArray());
        }
        public static ShaderDescriptor NewProfile(this ShaderDescriptor descriptor, string newProfile)
        {
            return new ShaderDescriptor(descriptor.Path,
                newProfile,
                descriptor.EntryPoint,
                descriptor.Defines.ToArray());
        }
        public static ShaderDescriptor AddDefine(this ShaderDescriptor descriptor,
            string name,
            string definition)
        {
            return descriptor.AddDefines(new ShaderMacro(name, definition));
        }

        /// <summary>
        /// Replaces the profile with the one ShaderCompiler reports for shader type T on this
        /// device, whatever profile was set before.
        /// </summary>
        public static ShaderDescriptor AutoProfile<T>(this ShaderDescriptor descriptor, DxDevice device) where T : class
        {
            return descriptor.NewProfile(ShaderCompiler.GetShaderProfile<T>(device));
        }
      
    }
}
