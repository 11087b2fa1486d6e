/*
 * Sorts particles by view depth on the GPU and returns a buffer of sorted indices. Each call
 * builds depth keys from the emitted positions using the camera's view matrix, then sorts the
 * key-index pairs. The sorter is sized to the system's capacity and rebuilt when that changes. The
 * key builder and the shared sort shaders live for the whole service.
 */
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.Particles;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class ZSortParticles : System.IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        ZKeyBuilder keyBuilder;
        SortShaders sortShaders;
        /// <summary>
        /// Created lazily in This, so it stays null until the first call with a particle system.
        /// </summary>
        SortKeyValuePair sorter;

        public ZSortParticles(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            keyBuilder = new ZKeyBuilder(graphicsDevice);
            sortShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>(SchaderCollectionStorage.PreferShared);
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref keyBuilder);
            Utilities.SafeDispose(ref sorter);

            // Shared shader collections are released through the factory rather than disposed.
            graphicsDevice.ShaderCollectionFactory.Release(sortShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.particles.zsort", "ZSort", "Particles", SubCategory = "Direct3D11", Author = "jdoe", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(
            ParticleReader particleSystem,
            Camera camera,
            bool backToFront = true)
            
        {
            if (particleSystem == null)
                return null;

            // Rebuilds the sorter when capacity changes, e.g. from 1000 to 2000 particles, so its
            // index buffer length follows Properties.Count.
            if(sorter != null && sorter.SortedIndexBuffer.ElementCount != particleSystem.Properties.Count)
            {
                sorter.Dispose();
                sorter = null;
            }    
            if (sorter == null)
            {
                sorter = new SortKeyValuePair(graphicsDevice, sortShaders, particleSystem.Properties.Count);
            }

            // With no camera, a default Camera supplies the view matrix.
            var c = camera ?? new Camera();
            var emitInfo = particleSystem.GetEmitData(graphicsDevice.GraphicsContext);

            keyBuilder.BuildTable(
                graphicsDevice.GraphicsContext,
                particleSystem.GetReadView(ParticleAttribute.Position),
                c.ViewMatrix,
                sorter.WriteKeyBuffer,
                (int)emitInfo.EmitCount,
                !backToFront
            );

            // Only the first EmitCount entries are keyed and sorted, and the inverted backToFront
            // flag is passed to both steps alike.
            sorter.Sort(graphicsDevice.GraphicsContext, (int)emitInfo.EmitCount, !backToFront);

            return sorter.SortedIndexBuffer;
        }
    }

}
