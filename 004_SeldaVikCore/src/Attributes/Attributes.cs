/*
 * Declares attributes: three carry no data, InnerTypeAttribute holds a required property name and
 * ReplaceTypeAttribute holds a Type. None of them do anything beyond storing their constructor
 * arguments.
 */
using System;

namespace SeldaVik.Core.Attributes
{
    public class ClosedGenericAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class InnerTypeAttribute : Attribute
    {
        private readonly string propertyName;

        public string PropertyName => this.propertyName;

        /// <summary>
        /// Null and empty names throw ArgumentException, so PropertyName is never null or empty
        /// once the attribute exists.
        /// </summary>
        public InnerTypeAttribute(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException(nameof(propertyName), "Musts not be null or empty");
            }
            this.propertyName = propertyName;
        }
    }

    public sealed class NonExposableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ReplaceTypeAttribute : Attribute
    {
        private readonly Type replaceType;

        public Type ReplacedType => this.replaceType;

        /// <summary>
        /// Unlike InnerTypeAttribute there is no null check, so ReplacedType returns whatever was
        /// passed, including null.
        /// </summary>
        public ReplaceTypeAttribute(Type replaceType)
        {
            this.replaceType = replaceType;
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class TitleAttribute : Attribute
    {
    }
}
