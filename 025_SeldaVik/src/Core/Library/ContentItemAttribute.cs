using System;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// Marks a Guid parameter as an asset id, limited to content of one type.
    /// </summary>
    public class ContentItemAttribute : Attribute
    {
        public readonly Guid ContentTypeId;

        public ContentItemAttribute(Guid contentTypeId)
        {
            this.ContentTypeId = contentTypeId;
        }
    }
}
