namespace SeldaVik.Core
{
    using System;

    /// <summary>
    /// The content object is typed by SerializedContentType.
    /// </summary>
    public interface ISerializableContent
    {
        Type SerializedContentType { get; }
        object SerializedContentObject { get; set; }

        /// <summary>
        /// True when the content must be loaded after the node's parameters are set.
        /// </summary>
        bool ApplyPostProperties { get; }
    }
}
