namespace SeldaVik.Library.Custom.Assets
{
    using System;

    public static class AudioContentType
    {
        /// <summary>
        /// Fixed identifier; changing it stops matching stored audio content.
        /// </summary>
        public const string ContentTypeId_Str = "E5375FB0-7EEB-43CD-862B-167DA22300E8";

        public static readonly Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
