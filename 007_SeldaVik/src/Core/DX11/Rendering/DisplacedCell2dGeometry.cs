/*
 * Presents a cell geometry whose topology comes from an assigned initial container, while its
 * positions can be switched to a writable buffer of its own. AssignInitial must come before any
 * getter is used. SetMaxVertex must run before WriteBuffer is written to or Dispose is called.
 * MarkAsDisplaced makes PositionBuffer return the writable buffer, and Reset switches back to the
 * initial positions without touching either buffer.
 */
using System;
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using TriangleNet.Tools;
using TriangleNet.Geometry;
using SharpDX;

namespace SeldaVik.Core.DX11.Rendering
{
    public class DisplacedCell2dGeometry : ICell2dGeometryContainer, IDisposable
    {
        private readonly RenderDevice device;

        public DisplacedCell2dGeometry(RenderDevice device) 
        {
            if (device == null) throw new ArgumentNullException("device");
            this.device = device;
        }

        private ICell2dGeometryContainer initial;

        public void SetMaxVertex(int vertexCount) 
        {
            // Reallocates only when the size changes: calling SetMaxVertex(100) twice keeps the
            // first buffer and its contents, while a later SetMaxVertex(120) disposes that buffer
            // and creates a new one.
            if (this.positionBuffer != null && this.positionBuffer.ElementCount != vertexCount) {
                this.positionBuffer.Dispose();
                this.positionBuffer = null;
            }
            if (this.positionBuffer == null)
                this.positionBuffer = DX11StructuredBuffer.CreateWriteable<Vector3>(device, vertexCount);
        }

        public DX11StructuredBuffer WriteBuffer { get { return this.positionBuffer; } }

        public void AssignInitial(ICell2dGeometryContainer initial) 
        {
            this.initial = initial;
        }

        private DX11StructuredBuffer positionBuffer;
        private bool displaced;

        public void MarkAsDisplaced() 
        {
            this.displaced = true;
        }

        public void Reset()
        {
            this.displaced = false;
        }

        public DX11StructuredBuffer PositionBuffer { get { return this.displaced ? positionBuffer : initial.PositionBuffer; } }
        public DX11StructuredBuffer CellPointOffsetBuffer { get { return initial.CellPointOffsetBuffer; } }
        public DX11StructuredBuffer CellPointCountBuffer { get { return initial.CellPointCountBuffer; } }
        public DX11StructuredBuffer CellDataBuffer { get { return initial.CellDataBuffer; } }

        public void Dispose()
        {
            positionBuffer.Dispose();
        }

        /// <summary>
        /// Taken from the initial container even while displaced, so it does not follow the
        /// writable buffer's size.
        /// </summary>
        public int VertexCount { get { return initial.VertexCount; } }
    }
}
