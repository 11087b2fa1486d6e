/*
 * Owns an append-style structured buffer of Vector3 positions plus an indirect dispatch buffer,
 * both created on the given device. The position buffer's capacity follows MaxElementCount, which
 * starts at 16. Changing it recreates the buffer. GridHash is a settable reference to a grid hash
 * object.
 */
namespace SeldaVik.Core.DX11.Rendering.PointClouds {
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX.Direct3D11;
    using SharpDX;
    using EvveTo.Particles;

    public class PointCloud {
        readonly RenderDevice device;
        DX11StructuredBuffer positionBuffer;
        DispatchIndirectBuffer dispatchBuffer;
        public PointCloud(RenderDevice device) {
            this.device = device;
            this.dispatchBuffer = new DispatchIndirectBuffer(this.device);
            this.BuildBuffer();
        }
        /// <summary>
        /// Disposes any existing buffer before allocating the new one, so earlier contents are lost
        /// on every rebuild.
        /// </summary>
        private void BuildBuffer() {
            if (this.positionBuffer != null)
            {
                positionBuffer.Dispose();
            }

            positionBuffer = DX11StructuredBuffer.CreateAppend<Vector3>(this.device, elementCount);
        }
        private int elementCount = 16;
        public int MaxElementCount {
            get {
                return elementCount;
            }
            // Setting the same value is a no-op. Any different value triggers BuildBuffer and a
            // new allocation.
            set {
                if (elementCount != value) {
                    elementCount = value;
                    BuildBuffer();
                }
            }
        }

        public DX11StructuredBuffer PositionBuffer {
            get {
                return positionBuffer;
            }
        }
        public void UpdateDispatchBuffer(RenderContext context) {
        }
        public IGridHashObject GridHash { get; set; }
        public void Dispose() {
            dispatchBuffer.Dispose();
            positionBuffer.Dispose();
        }
    }
}
