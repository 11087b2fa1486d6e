using System;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using Device1 = SharpDX.Direct3D11.Device1;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A collection of logical blend states.
    /// </summary>
    public class LogicalBlendStates : IDisposable
    {
        /// <summary>
        /// One state per LogicOperation value, indexed by the enum's integer value.
        /// </summary>
        private BlendState[] defaultStates;

        /// <summary>
        /// Creates a collection of default logical blend states with the corresponding logical operation.
        /// </summary>
        /// <param name="device">Direct3D11.1 device interface.</param>
        public LogicalBlendStates(Device1 device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // Sixteen slots, covering LogicOperation values 0 to 15 filled by the loop below.
            defaultStates = new BlendState[16];
            BlendStateDescription1 description = new BlendStateDescription1()
            {
                AlphaToCoverageEnable = false,
                IndependentBlendEnable = false
            };

            // Blending must stay off while the logic operation is on, because the two cannot be
            // enabled together on a target.
            RenderTargetBlendDescription1 renderTargetDescription = new RenderTargetBlendDescription1
            {
                IsBlendEnabled = false,
                IsLogicOperationEnabled = true,
                AlphaBlendOperation = BlendOperation.Add,
                BlendOperation = BlendOperation.Add,
                DestinationAlphaBlend = BlendOption.Zero,
                DestinationBlend = BlendOption.Zero,
                RenderTargetWriteMask = ColorWriteMaskFlags.All,
                SourceAlphaBlend = BlendOption.One,
                SourceBlend = BlendOption.One
            };

            // Slot i holds the state for LogicOperation i, so GetState can index directly by the
            // enum.
            for (int i = 0; i < 16; i++)
            {
                renderTargetDescription.LogicOperation = (LogicOperation)i;
                description = description.ApplyToAllTargets1(ref renderTargetDescription);
                defaultStates[i] = new BlendState1(device, description);
            }
        }

        /// <summary>
        /// Gets a default logival blend state.
        /// </summary>
        /// <param name="preset">Abstract identifier of the state.</param>
        /// <returns>The blend state.</returns>
        public BlendState GetState(LogicOperation preset)
        {
            // A value outside 0 to 15 throws IndexOutOfRangeException.
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
