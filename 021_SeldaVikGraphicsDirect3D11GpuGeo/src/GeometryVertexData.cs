/*
 * Allocates and looks up the per-vertex GPU buffers of one geometry. The constructor creates a raw
 * buffer for each attribute the description enables, readable as a vertex buffer and a shader view
 * and writable as an unordered view. Each buffer is stored under the key (int)attribute + slot, so
 * weight channels take consecutive keys starting at Weight. Every lookup goes through that
 * dictionary, and the view getters package buffers for drawing, with the vertex count read from a
 * GPU count buffer.
 */
using System;
using SeldaVik.Core.Maths;
using System.Collections.Generic;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    public sealed class GeometryVertexData : System.IDisposable
    {
        public const int VertexLocation = 0;

        #region fields

        /// <summary>
        /// From provided vertex structure in GpuGeometryDescription.
        /// </summary>
        private GpuGeometryDescription description;
        /// <summary>
        /// dictionary from attribute slot to buffer
        /// </summary>
        private Dictionary<int, ReadWriteRawBuffer> vertexBuffers = new Dictionary<int, ReadWriteRawBuffer>();

        #endregion

        #region constructors

        public GeometryVertexData(Direct3D11GraphicsDevice graphicsDevice, GpuGeometryDescription description)
        {
            this.description = description;

            CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Position, 0);
            // Position and normal exist for every description; the other attributes depend on its
            // flags.
            CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Normal, 0);

            if (description.EnableTexCoord)
            {
                CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Texcoord, 0);
            }

            if (description.EnableObjectId)
            {
                CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.ObjectID, 0);
            }

            // Tangent and binormal need texture coordinates as well, and GetVertexViews applies
            // the same condition.
            if (description.EnableTangentFrame && description.EnableTexCoord)
            {
                CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Tangent, 0);
                CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Binormal, 0);
            }

            // Channel i is stored under (int)Weight + i; with a count of 0, no weight buffer
            // exists.
            for (int i = 0; i < description.VertexWeightChannelCount; i++)
            {
                CreateVertexBuffer(graphicsDevice, GeometryVertexAttribute.Weight, i);
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Gets the vertex buffer carrying the requested attribute.
        /// </summary>
        public ReadWriteRawBuffer GetVertexBuffer(GeometryVertexAttribute attribute)
        {
            // The dictionary lookup throws KeyNotFoundException for an attribute that was not
            // created; asking for Weight returns channel 0.
            return vertexBuffers[(int)attribute];
        }

        /// <summary>
        /// Gets the vertex weight channel refered to by this slot (wraps around)
        /// </summary>
        public ReadWriteRawBuffer GetVertexWeightBuffer(int slot)
        {
            // With zero weight channels there is no buffer under any weight key to return.
            var wrappedSlot = (int)GeometryVertexAttribute.Weight + slot.InfiniteModIndexer(description.VertexWeightChannelCount);
            return vertexBuffers[wrappedSlot];
        }

        /// <summary>
        /// Internal function to initialize a vertex buffer of the requested attribute.
        /// </summary>
        private void CreateVertexBuffer(Direct3D11GraphicsDevice graphicsDevice, GeometryVertexAttribute vertexAttribute, int slotIndex)
        {
            // A repeated key throws instead of replacing the existing buffer. The size is
            // MaxVertexCount times the element size, e.g. 1000 vertices of Position give 12000
            // bytes.
            var vertexIndex = (int)vertexAttribute + slotIndex;

            if (vertexBuffers.ContainsKey(vertexIndex))
            {
                throw new System.InvalidOperationException("vertex attribute already exists");
            }

            // add buffers to list
            vertexBuffers[vertexIndex] = new ReadWriteRawBuffer(graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                    description.MaxVertexCount * vertexAttribute.GetVertexSize(),
                    new RawBufferBinding(RawBufferReadFlags.VertexBuffer | RawBufferReadFlags.ShaderView, RawBufferWriteMode.UnorderedView),
                    null));
        }

        /// <summary>
        /// Gets the shader data codepacked as a vertex buffer view
        /// </summary>
        public VertexBufferReadView GetVertexBufferView(GeometryVertexAttribute vertexAttribute, ReadWriteRawBuffer readCountBuffer)
        {
            ReadWriteRawBuffer buffer = vertexBuffers[(int)vertexAttribute];

            // The vertex count comes from location 0 of the count buffer on the GPU, while
            // GeometryFaceData reads its index count at location 16 of the buffer it is given.
            return new VertexBufferReadView()
            {
                Buffer = buffer.Buffer,
                FirstVertexLocation = 0,
                ShaderReadView = buffer.ReadView,
                VertexCountView = new VertexCounterView()
                {
                    DispatchBuffer = readCountBuffer.Buffer,
                    IsInGpuBuffer = true,
                    VertexCountLocation = 0,
                },
                VertexSize = vertexAttribute.GetVertexSize(),
            };
        }

        /// <summary>
        /// Gets all the shader data codepacked as vertex buffer views
        /// </summary>
        public VertexBufferReadView[] GetVertexViews(ReadWriteRawBuffer readCountBuffer)
        {
            // The count mirrors the branches below. For example, texcoord, tangent frame and
            // object ID all on give 6 views: position, normal, texcoord, tangent, binormal and
            // object ID. Weight channels are never included.
            int numBuffers = 2;
            if (description.EnableTexCoord)
            {
                numBuffers++;
                if (description.EnableTangentFrame) numBuffers += 2;
            }
            if (description.EnableObjectId) numBuffers++;

            VertexBufferReadView[] views = new VertexBufferReadView[numBuffers];

            views[0] = GetVertexBufferView(GeometryVertexAttribute.Position, readCountBuffer);
            views[1] = GetVertexBufferView(GeometryVertexAttribute.Normal, readCountBuffer);

            if (description.EnableTexCoord)
            {
                views[2] = GetVertexBufferView(GeometryVertexAttribute.Texcoord, readCountBuffer);
                if (description.EnableTangentFrame)
                {
                    views[3] = GetVertexBufferView(GeometryVertexAttribute.Tangent, readCountBuffer);
                    views[4] = GetVertexBufferView(GeometryVertexAttribute.Binormal, readCountBuffer);
                }
            }
            // Object ID always takes the last entry, e.g. index 2 when texcoords are off.
            if (description.EnableObjectId) views[numBuffers - 1] = GetVertexBufferView(GeometryVertexAttribute.ObjectID, readCountBuffer);

            return views;
        }

        #endregion

        public void Dispose()
        {
            foreach (var buffer in vertexBuffers.Values)
            {
                buffer.Dispose();
            }
            // After clearing, a second Dispose finds no buffers to dispose again.
            vertexBuffers.Clear();
        }
    }
}
