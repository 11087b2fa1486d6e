/*
 * Generates a 3D noise volume texture through a processor built once in the constructor from a
 * shader collection. Apply copies frequency, offset, reference value, strength and mode into the
 * processor. It then calls Set with the volume size and returns the processor's Result. Dispose
 * releases the processor and hands the shaders back to the factory.
 */
using System;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX;
using SeldaVik.Core.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class iqNoise3dVolumeNode : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private iqNoiseVolume3d processor;
        private iqNoiseVolumeShaders shaders;

        public iqNoise3dVolumeNode(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }
            this.graphicsDevice = graphicsDevice;
            // The shader collection must exist first, because the processor is built from it.
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<iqNoiseVolumeShaders>();
            processor = new iqNoiseVolume3d(this.graphicsDevice, shaders);
        }

        [Metadata("flt.library.graphics.direct3d11.volumes.iqnoise3d", "iqNoise3d", "Direct3D11", SubCategory = "Volume", Author = "daldetro", Help = "")]
        [Operator(false)]
        public Texture3dReadView Apply([Default(64)] int width,
                                          [Default(64)] int height,
                                          [Default(64)] int depth,
                                          VolumeNoiseMode mode,
                                          [Default(5.0f)] Vector3 frequency,
                                          Vector3 offset,
                                          [Default(1.0f)] float strength,
                                          float referenceValue)
        {
            // All parameters are assigned before Set is called with the size, and Result is read
            // only after Set.
            processor.Data.frequency = frequency;
            processor.Data.offset = offset;
            processor.Data.referenceValue = referenceValue;
            processor.Data.strength = strength;
            processor.Mode = mode;
            // The three dimensions are packed into one Int3, for example 64×64×64 by default.
            processor.Set(new Int3(width, height, depth));
            return processor.Result;
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref processor);
            // The processor is disposed before the shaders it was built from are released.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
