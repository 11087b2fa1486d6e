/*
 * Holds one fixed content-type identifier, both as a string and as a Guid parsed once from it.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public static class QuadMeshContentType
{
    public const string ContentTypeId_Str = "96B2847F-9DED-403C-8254-B6669C580128";
    public readonly static Guid ContentTypeId_Guid = Guid.Parse(ContentTypeId_Str);
}
