/*
 * Holds the fixed GUID, as text and as a parsed Guid, that identifies font asset content.
 */
namespace SeldaVik.Core.Graphics
{
    using System;

    public sealed class FontAssetTypeId
    {
        public const string ContentType_Str = "4A181C28-CC38-4397-88F6-A26F1AE938BF";

        public static readonly Guid ContentTypeId = new Guid(ContentType_Str);
    }
}
