/*
 * Attribute types for marking post-processor classes and properties; they carry little or no data
 * themselves. TextureImportAttribute records which texture role (input, albedo, normals or depth)
 * a property receives. ImportPropertyAttribute records whether an import may be left unset. Each
 * attribute can appear at most once on its target.
 */
using System;

namespace EvveTo.PostProcessing
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class CompositeProcessorAttribute : Attribute
    {
        public CompositeProcessorAttribute()
        {

        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class TextureImportAttribute : Attribute
    {
        public enum Usage
        {
            Input,
            Albedo,
            Normals,
            Depth
        }

        public TextureImportAttribute(Usage usage)
        {
            TextureUsage = usage;
        }

        public Usage TextureUsage { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class CompositePropertyAttribute : Attribute
    {
        public CompositePropertyAttribute()
        {

        }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ImportPropertyAttribute : Attribute
    {
        public ImportPropertyAttribute(bool optional = false)
        {
            this.Optional = optional;
        }

        public bool Optional { get; private set; }
    }
}
