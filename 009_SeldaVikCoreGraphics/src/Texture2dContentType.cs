/*
 * Holds the fixed GUID, as text and as a parsed Guid, that identifies 2D texture content.
 */
namespace SeldaVik.Core.Graphics
{
    using System;

    public static class Texture2dContentType
    {
        public const string ContentTypeId_Str = "891EC558-084F-4CAA-A4E9-8D0716EF5D67";

        public static readonly Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
    }
}
