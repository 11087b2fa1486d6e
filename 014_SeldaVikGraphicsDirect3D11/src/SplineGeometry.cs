/*
 * Allocates one GPU structured buffer per attribute in a spline description and keeps only a read
 * view of each. Each buffer's size comes from the description's element count for that attribute
 * and the attribute's element size. Views are found by attribute and released together by Dispose.
 */
using System;
using System.Collections.Generic;

using SeldaVik.Core.Graphics.Geometry.Splines;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    public class SplineGeometry : IDisposable
    {
        private readonly SplineGeometryDescription description;

        List<SplineGeometryBuffer> buffers = new List<SplineGeometryBuffer>();

        public int SplineCount { get { return description.SplineCount; } }
        public int ControlPointPerSpline { get { return description.ControlPointPerSpline; } }

        public StructuredBufferReadView GetBuffer(SplineAttribute attribute)
        {
            // Linear search; the first buffer with the attribute wins, and null means the
            // description had none.
            foreach(var buffer in buffers)
            {
                if (buffer.desc.Attribute == attribute) return buffer.bufferView;
            }
            return null;
        }

        public SplineGeometry(Direct3D11GraphicsDevice graphicsDevice, SplineGeometryDescription description)
        {
            this.description = description;
            foreach (var attr in description.Attributes)
            {
                // The using block disposes the writeable buffer wrapper once its read view has
                // been taken; only the view is kept.
                using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(description.GetElementCount(attr), attr.Attribute.GetElementSize()))
                {
                    buffers.Add( new SplineGeometryBuffer()
                    {
                         bufferView = buffer.AcquireReadView(),
                         desc = attr
                    });
                }
            }
        }

        #region Dispose
        public void Dispose()
        {
            foreach(var buffer in buffers)
            {
                buffer.bufferView.Dispose();
            }
            // Clearing the list makes a second Dispose a no-op.
            buffers.Clear();
        }

        #endregion

        private struct SplineGeometryBuffer
        {
            public SplineAttributeDescription desc;
            public StructuredBufferReadView bufferView;
        }
    }
}
