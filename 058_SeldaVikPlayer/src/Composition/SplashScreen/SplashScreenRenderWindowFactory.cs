/*
 * Builds the splash-screen render window once and shows it with a background image from the splash
 * file system. The constructor reads /data/splash.flasset, unpacks it with the package reader and
 * uploads the bytes as a texture. CreateRenderWidow creates the window on its first call, applies
 * the maximized setting, shows the form, sets the texture as the output background and presents
 * one frame. Later calls return the cached window.
 */
using SeldaVik.Graphics.Direct2D;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Desktop;
using SeldaVik.Library.Base;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zio;

namespace SeldaVik.Player.Composition.SplashScreen
{
    public sealed class SplashScreenRenderWindowFactory : IRenderWindowFactory
    {
        private SplashFileSystem fileSystemProvider;
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly Direct2DRenderContext d2dContext;
        private readonly Func<IReadOnlyList<IRenderWindowBehaviour>> behavioursFactory;

        private RenderWindow renderWindow;
        private Texture2dReadView texture;

        public SplashScreenRenderWindowFactory(Direct3D11GraphicsDevice graphicsDevice, Direct2DRenderContext d2dContext,
            Func<IReadOnlyList<IRenderWindowBehaviour>> behaviours, SplashFileSystem fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.d2dContext = d2dContext;
            this.behavioursFactory = behaviours;
            this.fileSystemProvider = fileSystemProvider;
            unsafe
            {
                try
                {
                    // Any exception here, including bytes[0] failing on an empty unpacked array,
                    // is swallowed and leaves texture null.
                    var bytes = SeldaVik.Core.IO.Package.PackageReader.FromByteArray(fileSystemProvider.fileSystem.ReadAllBytes("/data/splash.flasset")).Read();

                    // Pinning the array keeps the garbage collector from moving it while its
                    // address is passed to the texture loader.
                    fixed (byte* bytesPtr = &bytes[0])
                    {
                        this.texture = this.graphicsDevice.ResourceFactory.LoadTexture2dFromMemory(
                            new IntPtr(bytesPtr), bytes.Length, false);
                    }
                }
                catch { }
            }
        }

        public RenderWindow CreateRenderWidow(SeldaVik.Core.INamed source, RenderWindowCreationOptions creationOptions) 
        {
            // Only the first call's source and options are used; later calls ignore their
            // arguments.
            if (renderWindow is null)
            {
                renderWindow = new RenderWindow(graphicsDevice, d2dContext, source, creationOptions, behavioursFactory());

                renderWindow.RenderForm.ShowIcon = false;

                if (PlayerConfiguration.IsMaximized)
                {
                    renderWindow.RenderForm.FormBorderStyle = FormBorderStyle.None;
                    renderWindow.RenderForm.WindowState = FormWindowState.Maximized;
                }

                renderWindow.RenderForm.Show();

                renderWindow.IgnorePosition = true;
                renderWindow.Output.BackgroundTexture = texture;
                renderWindow.Present(false);
                
            }
            return renderWindow;
        }
    }
}
