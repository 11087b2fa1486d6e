/*
 * Attribute carrying one non-empty category string, placeable once on any target; the constructor
 * rejects a null or empty category with an ArgumentException.
 */
namespace SeldaVik.Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class CategoryAttribute : Attribute
    {
        private readonly string category;

        public string Category
        {
            get { return category; }
        }

        public CategoryAttribute(string category)
        {
            if (string.IsNullOrEmpty(category))
                throw new ArgumentException("Musts not be null or empty", "category");
            this.category = category;
        }
    }
}
