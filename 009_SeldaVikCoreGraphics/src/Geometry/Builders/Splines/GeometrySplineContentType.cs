/*
 * Exposes one fixed identifier both as a string constant and as a Guid parsed from it.
 */
using System;

namespace SeldaVik.Core.Graphics.Geometry.Builders.Splines
{
    public static class GeometrySplineContentType
    {
        public static readonly Guid ContentTypeId_Guid = new Guid(ContentTypeId_Str);
        public const string ContentTypeId_Str = "D479994B-0F4A-44EF-BFA0-6222E3E8D971";
    }
}
