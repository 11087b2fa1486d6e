/*
 * Holds the arguments for one compute dispatch, either fixed thread group counts or an
 * indirect-arguments buffer with a byte offset, and issues it on the graphics context's device
 * context when Dispatch is called.
 */
using SharpDX;
using SharpDX.Direct3D11;
using System;

using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11
{
    public sealed class Dispatcher
    {
        private Int3 groupCount;

        private Boolean isIndirect;
        private Buffer indirectBuffer;
        private Int32 indirectBufferLocation;

        public Dispatcher(Int3 groupCount)
        {
            this.groupCount = groupCount;

            this.isIndirect = false;
        }

        /// <summary>
        /// With this constructor, the GPU reads the group counts from indirectBuffer at byte offset
        /// indirectBufferLocation when Dispatch runs, so groupCount stays unused.
        /// </summary>
        public Dispatcher(Buffer indirectBuffer, Int32 indirectBufferLocation)
        {
            this.indirectBuffer = indirectBuffer;
            this.indirectBufferLocation = indirectBufferLocation;

            this.isIndirect = true;
        }

        public void Dispatch(Direct3D11GraphicsContext graphicsContext)
        {
            var context = (DeviceContext)graphicsContext;

            if (isIndirect)
            {
                context.DispatchIndirect(indirectBuffer, indirectBufferLocation);
            }
            else
            {
                context.Dispatch(groupCount.X, groupCount.Y, groupCount.Z);
            }
        }
    }
}
