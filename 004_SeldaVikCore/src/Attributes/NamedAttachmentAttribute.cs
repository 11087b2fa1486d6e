namespace SeldaVik.Core.Attributes
{
    using System;

    /// <summary>
    /// Binds the parameter made from the property to the effect variable of this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class NamedAttachmentAttribute : Attribute
    {
        private readonly string name;

        public string Name
        {
            get { return this.name; }
        }

        public NamedAttachmentAttribute(string name)
        {
            this.name = name;
        }
    }
}
