/*
 * Fixed shader register slots for scene data. Constant buffers use slots 8 to 10, and texture and
 * light buffer views use 80 to 90; these fit within Direct3D 11's 14 constant-buffer slots and 128
 * shader-resource slots per stage. The environment map and the light map both use sampler slot 15,
 * the last of 16, so they share one sampler binding.
 */
namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public static class SceneSlots
    {
        public const int LightInfoConstantBufferSlot = 10;
        public const int ShadowInfoConstantBufferSlot = 9;
        public const int LightMapConstantBufferSlot = 8;

        public const int EnvironmentMapSamplerSlot = 15;
        public const int LightMapSamplerSlot = 15;

        public const int EnvironmentMapTextureSlot = 80;
        public const int IrradianceMapTextureSlot = 81;
        public const int DirectionalLightBufferSlot = 82;
        public const int PointLightBufferSlot = 83;
        public const int SpotLightBufferSlot = 84;
        public const int GBufferDiffuseTextureSlot = 85;
        public const int GBufferNormalTextureSlot = 86;
        public const int GBufferSpecularTextureSlot = 87;
        public const int GBufferEmissiveTextureSlot = 88;
        public const int GBufferDepthTextureSlot = 89;
        public const int ShadowMapTextureSlot = 90;
    }
}
