/*
 * Fixed slot numbers for binding resources to the pipeline; RenderLayerContext.AttachBuffers binds
 * its frame-size, world, camera and opacity constant buffers to the first four of these for every
 * shader stage.
 */
namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    public static class ConstantSlots
    {
        public const int WorldConstantBufferSlot = 11;
        public const int CameraConstantBufferSlot = 12;
        public const int OpacityConstantBufferSlot = 10;
        public const int FrameBufferSizeSlot = 8;

        public const int LightInfoConstantBufferSlot = 10;

        /// <summary>
        /// Texture and light-buffer slots form a separate group numbered 80 to 84.
        /// </summary>
        public const int EnvironmentMapTextureSlot = 80;
        public const int IrradianceMapTextureSlot = 81;
        public const int DirectionalLightBufferSlot = 82;
        public const int PointLightBufferSlot = 83;
        public const int SpotLightBufferSlot = 84;
    }
}
