/*
 * Builds a linked-list structure on the GPU from a structured buffer of three-float positions, for
 * use as a graph operator. The constructor creates one shader collection, and every builder made
 * later shares it. The builder persists across calls, so repeated evaluations reuse its GPU
 * resources. Dispose returns the shaders to the factory and disposes any live builder.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    [ServiceImporter]
    public class BuildLinkedListBuffer : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private LinkedList3dBuilder builder;
        private LinkedListShaders shaders;

        public BuildLinkedListBuffer(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<LinkedListShaders>();
        }
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Utilities.SafeDispose(ref builder);
        }
        [Operator(false)]
        [Metadata("flt.library.graphics.direct3d11.buffer.linkedlist", "LinkedList", "Buffer", Author = "author", Help = Helps.linkedList, SubCategory = "Direct3D11")]
        public LinkedList3dBuilder This(
            StructuredBufferReadView positionBufferView,
            Matrix transform,
            [Default(16)]
            int cellCount)
        {
            if (positionBufferView == null)
            {
                return null;
            }

            // Each element must be exactly three 32-bit floats (12 bytes). Any other layout
            // returns null and leaves the existing builder untouched.
            if (positionBufferView.Stride != sizeof(float) * 3)
            {
                return null;
            }

            // A builder is tied to the cell count it was made with. Calls with 16, 16, then 32
            // reuse the first builder once, then dispose it and build a new one.
            if ((builder != null) && (builder.CellCount != cellCount))
            {
                builder.Dispose();
                builder = null;
            }

            if (builder == null)
            {
                builder = new LinkedList3dBuilder(graphicsDevice, shaders, cellCount);
            }

            // The whole buffer is processed each call, because the element count comes straight
            // from the view.
            builder.Apply(graphicsDevice.GraphicsContext, positionBufferView, transform, positionBufferView.ElementCount);

            return builder;
        }
    }
}
