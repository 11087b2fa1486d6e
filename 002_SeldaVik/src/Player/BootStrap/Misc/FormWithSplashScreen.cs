/*
 * Opens a borderless, maximized black window with a Direct3D11 swap chain and draws a splash
 * texture, loaded from the assets file system, onto it. The constructor loads the texture, shows
 * the form and wraps the swap chain's render view as a frame buffer. ShowSplash then draws and
 * presents in one call. Dispose releases the swap chain before the form whose handle it was
 * created from.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Texture;
using Zio;

namespace SeldaVik.Player.BootStrap.Misc
{
    public class FormWithSplashScreen : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        public Form form;
        public SwapChainTexture2d swapchain;
        private FrameBufferView fbo;
        private Texture2dReadView splashTexture;

        public unsafe FormWithSplashScreen(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystem)
        {
            this.graphicsDevice = graphicsDevice;

            byte[] data;

            data = Zio.FileSystemExtensions.ReadAllBytes(fileSystem.GetFileSystem(FileSystemType.Assets), "/splash.dds"); ;
            // Pinning the byte array keeps its address fixed while the loader reads from the raw
            // pointer. An empty file makes data[0] throw.
            fixed (byte* p = &data[0])
            {
                splashTexture = graphicsDevice.ResourceFactory.LoadTexture2dFromMemory((IntPtr)p, data.Length, false);
            }


            form = new Form();
            form.FormBorderStyle = FormBorderStyle.None;
            form.WindowState = FormWindowState.Maximized;
            form.Cursor = null;
            form.BackColor = Color.Black;
            form.Show();

            // The swap chain needs the window handle, so the form must be shown and have a handle
            // first.
            swapchain = graphicsDevice.ResourceFactory.CreateSwapchainFromhandle(form.Handle, MsaaSampleCount.One, true, false);
            fbo = FrameBufferView.FromRenderViews(new Texture2dRenderView[] { swapchain.RenderView });
        }

        public void ShowSplash()
        {
            var gfx = graphicsDevice.GraphicsContext;
            gfx.PushFrameBuffer(fbo);
            gfx.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);
            gfx.SetPipelineState(graphicsDevice.DefaultShaders.GetFullScreenTriangleTexture());

            gfx.ResourceBindings.AttachTextureReadView(splashTexture, 0, ResourceBindingStageFlags.Pixel);

            // Three vertices are drawn with a null input layout, and the full-screen-triangle
            // pipeline covers the target with them.
            gfx.DrawPoints(3, 0);
            gfx.PopFrameBuffer();

            swapchain.Present(true);
        }

        public void Dispose()
        {
            swapchain.Dispose();
            form.Dispose();
        }
    }
}
