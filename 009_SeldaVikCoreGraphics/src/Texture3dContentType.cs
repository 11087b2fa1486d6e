/*
 * Holds the fixed GUID, as text and as a parsed Guid, that identifies 3D texture content.
 */
namespace SeldaVik.Core.Graphics
{
    using System;

    public static class Texture3dContentType
    {
        public const string ContentTypeId_Str = "2052C5A0-AE8E-4AB2-85FA-F7C942C28BE6";

        public static readonly Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
