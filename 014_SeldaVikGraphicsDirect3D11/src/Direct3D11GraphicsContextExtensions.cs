/*
 * Draws a texture over the whole screen with a single triangle and no vertex buffer. It sets a
 * full-screen pipeline from DefaultShaders, attaches a null input layout with triangle-list
 * topology, binds the view to pixel-stage slot 0, draws three vertices and then unbinds slot 0.
 * The two methods differ only in their pixel shader.
 */
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class Direct3D11GraphicsContextExtensions
    {
        /// <summary>
        /// Draws the full screen triangle with a texture
        /// </summary>
        /// <param name="device"></param>
        /// <param name="readView"></param>
        public static void DrawFullScreenTexture(this Direct3D11GraphicsDevice device, Texture2dReadView readView)
        {
            device.GraphicsContext.SetPipelineState(device.DefaultShaders.GetFullScreenTriangleTexture());
            // With a null layout, the full-screen vertex shader has to produce positions without
            // any vertex data.
            device.GraphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            device.GraphicsContext.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);
            // Three vertices starting at index 0 form exactly one triangle in a TriangleList.
            device.GraphicsContext.DrawPoints(3, 0);
            // Slot 0 is detached after the draw so this texture does not stay bound to the pixel
            // stage for later draws.
            device.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }
        /// <summary>
        /// Draws the full screen triangle with a texture
        /// </summary>
        /// <param name="device"></param>
        /// <param name="readView"></param>
        public static void DrawFullScreenTexture_ColorBuffer(this Direct3D11GraphicsDevice device, Texture2dReadView readView)
        {
            device.GraphicsContext.SetPipelineState(device.DefaultShaders.GetFullScreenTriangleTexture_Constant());
            device.GraphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
            device.GraphicsContext.ResourceBindings.AttachTextureReadView(readView, 0, ResourceBindingStageFlags.Pixel);
            device.GraphicsContext.DrawPoints(3, 0);
            device.GraphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

    }
}
