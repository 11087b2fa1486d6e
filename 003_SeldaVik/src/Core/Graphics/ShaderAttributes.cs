/*
 * Defines attributes that tag classes and fields with shader data: source path, entry point and
 * byte-code kind, fixed macros, and named macro ranges given as bool modes, enum types or string
 * choices. Each one only stores its constructor arguments in readonly fields; the only behaviour
 * beyond that is ShaderMacroAttribute building a macro from its name and value.
 */
using SharpDX.Direct3D;
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// AllowMultiple lets one field or class carry several bool macros.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class, AllowMultiple = true)]
    public class ShaderBoolMacro : Attribute
    {
        public readonly string Name;
        public readonly Mode ApplyMode;

        public ShaderBoolMacro(string name, Mode mode)
        {
            Name = name;
            ApplyMode = mode;
        }

        public enum Mode
        {
            Define,
            ZeroOne,
            Both,
            Ternary
        }
    }

    /// <summary>
    /// Allowed at most once, and only on classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ShaderCollectionAttribute : Attribute
    {
        public readonly string Name;
        public readonly SchaderCollectionStorage Storage;

        /// <summary>
        /// This overload leaves Name null, so readers must handle a collection without a name.
        /// </summary>
        public ShaderCollectionAttribute(SchaderCollectionStorage storage)
        {
            Storage = storage;
        }

        public ShaderCollectionAttribute(string name, SchaderCollectionStorage storage)
        {
            Name = name;
            Storage = storage;
        }
    }

    /// <summary>
    /// Only one descriptor per field; ByteCodeType is taken from the shaderType argument.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ShaderDescriptorAttribute : Attribute
    {
        public readonly string Path;
        public readonly string EntryPoint;
        public readonly ShaderByteCodeType ByteCodeType;

        public ShaderDescriptorAttribute(string path, string entryPoint, ShaderByteCodeType shaderType)
        {
            Path = path;
            EntryPoint = entryPoint;
            ByteCodeType = shaderType;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ShaderEnumMacroRange : Attribute
    {
        public readonly string Name;
        /// <summary>
        /// Holds a Type rather than values; the constructor accepts any Type, enum or not.
        /// </summary>
        public readonly Type enumType;

        public ShaderEnumMacroRange(string name, Type enumType)
        {
            Name = name;
            this.enumType = enumType;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ShaderMacroAttribute : Attribute
    {
        public readonly string Name;
        public readonly string Value;
        /// <summary>
        /// Builds a new SharpDX ShaderMacro from Name and Value on every read.
        /// </summary>
        public ShaderMacro Macro => new ShaderMacro(Name, Value);

        public ShaderMacroAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class ShaderStringRange : Attribute
    {
        public readonly string Name;
        public readonly IReadOnlyList<string> Choices;

        /// <summary>
        /// Choices keeps the params array itself, not a copy, so a caller that passes an array and
        /// later edits it changes the choices.
        /// </summary>
        public ShaderStringRange(string name, params string[] choices)
        {
            Name = name;
            Choices = choices;
        }
    }
}
