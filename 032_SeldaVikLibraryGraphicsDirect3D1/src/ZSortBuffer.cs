/*
 * Sorts a buffer of three-float positions by camera depth on the GPU and returns the sorted index
 * buffer. A key builder writes depth keys from the view matrix into the sorter's key buffer, and
 * then the sorter orders those key-value pairs. The sorter is kept between calls and rebuilt only
 * when the element count changes. Dispose releases the sorter and key builder and returns the sort
 * shaders to the factory.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ZSortBuffer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private SortShaders sortShaders;
        private SortKeyValuePair sorter;
        private ZKeyBuilder keyBuilder;

        public ZSortBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            keyBuilder = new ZKeyBuilder(graphicsDevice);
            sortShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SortShaders>();
        }

        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref sorter);
            SeldaVik.Core.Utilities.SafeDispose(ref keyBuilder);
            // The shaders came from the factory, so they are released back to it rather than
            // disposed here.
            graphicsDevice.ShaderCollectionFactory.Release(sortShaders);
        }

        [Metadata("flt.library.graphics.direct3d11.buffer.zsort", "ZSort", "Buffer", SubCategory = "Direct3D11", Author = "daldetro", Help = "")]
        [Operator(false)]
        public StructuredBufferReadView This(StructuredBufferReadView readView, Camera camera, bool backToFront = true)
        {
            if (readView == null)
            {
                return null;
            }

            // A stride of 12 bytes is three 32-bit floats per element. Any other layout returns
            // null.
            if (readView.Stride != 12)
            {
                return null;
            }

            // A sorter sized for a different element count is replaced, for example a 1000-element
            // sorter when 2000 elements arrive.
            if (sorter != null && sorter.SortedIndexBuffer.ElementCount != readView.ElementCount)
            {
                sorter.Dispose();
                sorter = null;
            }

            if (sorter == null)
            {
                sorter = new SortKeyValuePair(graphicsDevice, sortShaders, readView.ElementCount);
            }

            // A null camera falls back to a default Camera.
            var cam = camera ?? new Camera();

            // Keys must be written into the sorter's key buffer before Sort runs. Both calls get
            // the same inverted flag, so the keys and the sort agree on direction.
            keyBuilder.BuildTable(graphicsDevice.GraphicsContext, readView, cam.ViewMatrix, sorter.WriteKeyBuffer, readView.ElementCount, !backToFront);

            sorter.Sort(graphicsDevice.GraphicsContext, readView.ElementCount, !backToFront);

            // The sorter owns the returned buffer, which is replaced when the element count
            // changes or the node is disposed.
            return sorter.SortedIndexBuffer;
        }
    }
}
