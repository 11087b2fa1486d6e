/*
 * Creates one FlexLibrary from the graphics device and its immediate context, passing null as the
 * third argument, and hands out that same instance every time the operator is evaluated.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Flex;
using SeldaVik.Library.Graphics;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Flex
{
    [ServiceImporter]
    public class FlexLibraryNode
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly FlexLibrary flexLibrary;

        public FlexLibraryNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The library is built once, in the constructor, so every consumer of this node shares
            // it.
            flexLibrary = new FlexLibrary
                (
                    (SharpDX.Direct3D11.Device)graphicsDevice,
                    (SharpDX.Direct3D11.DeviceContext)graphicsDevice.GraphicsContext,
                    null
                ); 
        }

        [Metadata("flt.library.graphics.direct3d11.particles.flex.library",
            "FlexLibrary",
            "Flex",
            SubCategory = "Direct3D11",
            Author = "jdoe",
            Help = "")]
        [Operator(false)]
        public FlexLibrary Sefl()
        {
            return flexLibrary;
        }
    }
}
