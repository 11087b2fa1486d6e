/*
 * Service class that keeps the Direct3D11 graphics device it is constructed with and exposes no
 * operation beyond its constructor.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ParticleToVolume
    {
        Direct3D11GraphicsDevice graphicsDevice;
        SeldaVik.Graphics.Direct3D11.Algorithms.PointToVolume renderer;
        public ParticleToVolume(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
        }
    }
}
