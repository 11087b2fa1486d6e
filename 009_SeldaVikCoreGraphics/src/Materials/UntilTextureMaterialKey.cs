/*
 * Pairs material data with a fixed GUID, as text and as a parsed Guid, that identifies this
 * material key content type.
 */
namespace SeldaVik.Core.Graphics.Materials
{
    using System;

    public sealed class UntilTextureMaterialKey
    {
        public UntilTextureMaterialData Data;

        public const string ContentType_Str = "F344805B-D3A6-4AD2-93E7-E4C4B2AD8862";

        public static readonly Guid ContentTypeId = new Guid(ContentType_Str);
    }
}
