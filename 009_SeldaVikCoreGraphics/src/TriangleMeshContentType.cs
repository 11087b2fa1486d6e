/*
 * Holds the fixed GUID, as text and as a parsed Guid, that identifies triangle mesh content.
 */
namespace SeldaVik.Core.Graphics
{
    using System;

    public static class TriangleMeshContentType
    {
        public const string ContentTypeId_Str = "9B91FE01-7E62-46D7-8AAD-B53FA479D157";

        public static readonly Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
