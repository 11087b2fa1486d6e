using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Lists which particle attributes a pass reads and which it writes, plus whether read/write
    /// resources are attached implicitly before a write.
    /// </summary>
    public struct BindingRequirements
    {
        /// <summary>
        /// If true, read/write resources are implicitely attached before performing a write.
        /// </summary>
        public bool AutoAttach;

        /// <summary>
        /// The read-required attributes.
        /// </summary>
        public ParticleAttribute ReadResources;

        /// <summary>
        /// The write-required attributes.
        /// </summary>
        public ParticleAttribute WriteResources;

        public BindingRequirements(ParticleAttribute readResources, ParticleAttribute writeResource, bool autoAttach)
        {
            ReadResources = readResources;
            WriteResources = writeResource;
            AutoAttach = autoAttach;
        }

        /// <summary>
        /// No write attributes, so a pass built from this binds nothing for writing.
        /// </summary>
        public static BindingRequirements ReadOnly(ParticleAttribute readResource, bool autoAttach)
        {
            return new BindingRequirements(readResource, ParticleAttribute.None, autoAttach);
        }

        /// <summary>
        /// No read attributes, so a pass built from this binds nothing for reading.
        /// </summary>
        public static BindingRequirements WriteOnly(ParticleAttribute writeResource, bool autoAttach)
        {
            return new BindingRequirements(ParticleAttribute.None, writeResource, autoAttach);
        }
    }
}
