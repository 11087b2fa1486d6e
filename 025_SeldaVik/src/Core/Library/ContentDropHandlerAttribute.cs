using System;

namespace SeldaVik.Core.Library
{
    /// <summary>
    /// Lets content of one type be dropped on the node's patch: the node is made with the dropped
    /// item's id in the named parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentDropHandlerAttribute : Attribute
    {
        public readonly string ParameterName;
        public readonly string DisplayName;
        public readonly Guid ContentTypeId;

        public ContentDropHandlerAttribute(string parameterName, string displayName, string contentTypeId)
        {
            this.ParameterName = parameterName;
            this.DisplayName = displayName;
            this.ContentTypeId = new Guid(contentTypeId);
        }
    }
}
