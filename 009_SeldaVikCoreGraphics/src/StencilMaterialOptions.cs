/*
 * Per-material flags for glow handling, shadow receiving, planar reflection and unlit rendering.
 */
namespace SeldaVik.Core.Graphics
{
    public struct StencilMaterialOptions
    {
        public GlowPassMode GlowMode;
        public bool DisableShadowReceiver;
        public bool EnablePlanarReflection;
        public bool Unlit;
    }
}
