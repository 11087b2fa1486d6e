/*
 * Render pass hints with explicit values from 0 to 4.
 */
namespace SeldaVik.DX11.SceneGraph
{
    public enum eRenderHint
    {
        Forward = 0,
        MRT = 1,
        Shadow = 2,
        DepthRead = 3,
        Editor = 4
    }
}
