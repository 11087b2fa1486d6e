/*
 * Holds three settable flags for shadow casting, reflection casting and environment inclusion.
 */
namespace SeldaVik.Core.Graphics.Materials
{
    public class MaterialDescriptor
    {
        public bool CastShadows { get; set; }
        public bool CastReflection { get; set; }
        public bool InEnvironment { get; set; }
    }
}
