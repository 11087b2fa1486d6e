/*
 * Where shaders are kept: a folder (0) or a resource (1).
 */
namespace SeldaVik.DX11
{
    public enum eShaderStore
    {
        Folder = 0,
        Resource = 1
    }
}
