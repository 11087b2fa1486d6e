/*
 * Names nine render phases, from G-buffer and forward through shadow map and UV map packing.
 */
namespace SeldaVik.Core.Graphics
{
    public enum RenderPhaseType
    {
        GBuffer,
        Forward,
        Alpha,
        Editor,

        ShadowMap,
        DepthPrepass,
        Environment,
        Reflection,
        UVMapPacked,
    }
}
