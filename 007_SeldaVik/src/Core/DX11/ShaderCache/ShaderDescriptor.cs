/*
 * Identifies one shader compilation by its source path, profile, entry point and preprocessor
 * defines, and decides whether two such identities are equal for cache lookups.
 */
using SeldaVik.Core.Collections;
using SharpDX.Direct3D;
using System.Linq;

namespace SeldaVik.Core.DX11.ShaderCache
{
    public class ShaderDescriptor
    {
        public string Path { get; private set; }
        public string Profile { get; private set; }
        public string EntryPoint { get; private set; }
        public ShaderMacro[] Defines { get; private set; }

        /// <summary>
        /// Defines are copied with ToArray, so later changes to the caller's array do not alter
        /// this descriptor.
        /// </summary>
        public ShaderDescriptor(string path, string profile, string entryPoint, ShaderMacro[] defines)
        {
            this.Path = path;
            this.Profile = profile;
            this.EntryPoint = entryPoint;
            this.Defines = defines.ToArray();
        }
        public ShaderDescriptor(string path, string profile, string entryPoint)
            : this(path, profile, entryPoint, new ShaderMacro[] { })
        {
        }
        /// <summary>
        /// Leaves the profile empty; ShaderFactory fills it in from the device and shader type.
        /// </summary>
        public ShaderDescriptor(string path, string entryPoint)
            : this(path, "", entryPoint, new ShaderMacro[] { })
        {
        }
        public bool HasDefines
        {
            get { return Defines != null && Defines.Length > 0; }
        }
        public bool IsEqual(ShaderDescriptor other)
        {
            if (this.EntryPoint != other.EntryPoint) return false;
            if (this.Profile != other.Profile) return false;
            if (this.Path != other.Path) return false;
            // Two descriptors without defines match here. Otherwise the decision is handed to
            // CompareUnordered on the two define arrays.
            if (this.HasDefines == false && other.HasDefines == false) return true;
            return Defines.CompareUnordered(other.Defines);
        }
    }
}
