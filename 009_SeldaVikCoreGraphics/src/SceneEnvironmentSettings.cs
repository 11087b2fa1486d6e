/*
 * Groups scene environment settings, which hold only fog: a color, a start distance, a density and
 * a depth-to-distance factor.
 */
namespace SeldaVik.Core.Graphics
{
    public struct SceneEnvironmentSettings
    {
        public SceneFogSettings Fog;
    }

    public struct SceneFogSettings
    {
        public SharpDX.Color4 Color;           
        public float StartDistance;
        public float Density;
        public float DepthToDistanceFoctor;        
    }
}
