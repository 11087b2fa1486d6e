/*
 * Five independent on/off switches for material texture maps; the default value has all of them
 * off.
 */
namespace SeldaVik.Graphics.Direct3D11
{
    public struct TextureMapOptions
    {
        public bool EmissiveEnabled;
        public bool DiffuseEnabled;
        public bool SpecularMetalEnabled;
        public bool RoughnessEnabled;
        public bool NormalMapEnabled;
    }
}
