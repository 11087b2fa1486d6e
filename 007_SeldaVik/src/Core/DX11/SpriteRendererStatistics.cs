/*
 * Counters gathered while rendering sprites, holding the number of draw calls.
 */
namespace SeldaVik.Core.DX11
{
    public struct SpriteRendererStatistics
    {
        public int DrawCallCount;
    }
}
