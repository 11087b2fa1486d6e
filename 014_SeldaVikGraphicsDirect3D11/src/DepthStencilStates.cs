/*
 * Builds twelve Direct3D 11 depth-stencil states from a device, returns them by
 * DepthStencilStatePreset, and releases the whole set in Dispose. Most presets come from one
 * description that is edited between creations. Each of those inherits the fields set before it,
 * so moving a block changes the states after it. The last preset starts from a fresh description
 * instead.
 */
using System;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Collection of default depth stencil state.
    /// </summary>
    public class DepthStencilStates : IDisposable
    {
        /// <summary>
        /// Indexed by DepthStencilStatePreset; each of the twelve slots is filled once.
        /// </summary>
        private DepthStencilState[] defaultStates;

        /// <summary>
        /// Creates a collection of default depth stencil states.
        /// </summary>
        /// <param name="device">Direct3D11 device interface.</param>
        public DepthStencilStates(Device device)
        {
            // Checked before anything is allocated or created.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            defaultStates = new DepthStencilState[12];
            // Starting point: depth test, depth writes and stencil all off; the Always comparison
            // lets every pixel through.
            DepthStencilStateDescription description = new DepthStencilStateDescription
            {
                IsDepthEnabled = false,
                IsStencilEnabled = false,
                DepthWriteMask = DepthWriteMask.Zero,
                DepthComparison = Comparison.Always
            };

            defaultStates[(int)DepthStencilStatePreset.Disabled /* 0 */] = new DepthStencilState(device, description);

            // Depth test on with LessEqual, so a pixel at the same depth as the stored value still
            // passes; writes are on.
            description.IsDepthEnabled = true;
            description.DepthWriteMask = DepthWriteMask.All;
            description.DepthComparison = Comparison.LessEqual;

            defaultStates[(int)DepthStencilStatePreset.LessEqualReadWrite] = new DepthStencilState(device, description);

            // Only the write mask changes: depth is tested but not written.
            description.DepthWriteMask = DepthWriteMask.Zero;

            defaultStates[(int)DepthStencilStatePreset.LessEqualReadOnly] = new DepthStencilState(device, description);

            // GreaterEqual: a pixel at depth 0.7 passes over a stored 0.4 and is rejected over a
            // stored 0.9.
            description.DepthWriteMask = DepthWriteMask.All;
            description.DepthComparison = Comparison.GreaterEqual;

            defaultStates[(int)DepthStencilStatePreset.GreaterEqualReadWrite] = new DepthStencilState(device, description);

            description.DepthWriteMask = DepthWriteMask.Zero;

            defaultStates[(int)DepthStencilStatePreset.GreaterEqualReadOnly] = new DepthStencilState(device, description);

            // Inherits the Zero write mask, so this state only passes pixels whose depth matches
            // the stored value exactly.
            description.DepthComparison = Comparison.Equal;

            defaultStates[(int)DepthStencilStatePreset.EqualReadOnly] = new DepthStencilState(device, description);

            // Always with writes on: every pixel passes and overwrites the stored depth.
            description.DepthWriteMask = DepthWriteMask.All;
            description.DepthComparison = Comparison.Always;

            defaultStates[(int)DepthStencilStatePreset.WriteOnly] = new DepthStencilState(device, description);

            // From here stencil is on, with all eight bits read and written (byte.MaxValue = 255).
            // Always plus Replace writes the reference value supplied at bind time, and a failed
            // stencil or depth test keeps the old stencil value.
            description.IsStencilEnabled = true;

            description.StencilReadMask = byte.MaxValue;
            description.StencilWriteMask = byte.MaxValue;
            description.BackFace.Comparison = Comparison.Always;
            description.BackFace.DepthFailOperation = StencilOperation.Keep;
            description.BackFace.FailOperation = StencilOperation.Keep;
            description.BackFace.PassOperation = StencilOperation.Replace;

            // Front faces get the same stencil operations as back faces.
            description.FrontFace = description.BackFace;

            // Depth is set explicitly to LessEqual read-write to go with the stencil replace.
            description.DepthWriteMask = DepthWriteMask.All;
            description.DepthComparison = Comparison.LessEqual;

            defaultStates[(int)DepthStencilStatePreset.LessEqualReadWriteStencilReplace] = new DepthStencilState(device, description);  // 6

            description.DepthComparison = Comparison.GreaterEqual;

            defaultStates[(int)DepthStencilStatePreset.GreaterEqualReadWriteStencilReplace] = new DepthStencilState(device, description);  // 7

            // Depth test off and stencil writes masked to 0, so the next two presets only test
            // stencil and change no stencil bits, whatever their pass operations are.
            description.DepthWriteMask = DepthWriteMask.Zero;
            description.DepthComparison = Comparison.Always;
            description.IsDepthEnabled = false;

            description.StencilWriteMask = 0;

            description.BackFace.PassOperation = StencilOperation.Keep;

            // Pixels pass where the stored stencil value differs from the reference, for example
            // stored 2 with reference 1.
            description.FrontFace.Comparison = Comparison.NotEqual;
            description.BackFace.Comparison = Comparison.NotEqual;

            defaultStates[(int)DepthStencilStatePreset.NoDepthStencilNotEqual] = new DepthStencilState(device, description);  // 8

            // Pixels pass only where the stored stencil value equals the reference.
            description.FrontFace.Comparison = Comparison.Equal;
            description.BackFace.Comparison = Comparison.Equal;

            defaultStates[(int)DepthStencilStatePreset.NoDepthStencilEqual] = new DepthStencilState(device, description);  // 9

            // A new description, so nothing from the earlier presets carries over.
            description = new DepthStencilStateDescription()
            {
                IsDepthEnabled = false,
                IsStencilEnabled = true,
                DepthWriteMask = DepthWriteMask.Zero,
                DepthComparison = Comparison.Always,
                StencilReadMask = byte.MaxValue,
                StencilWriteMask = byte.MaxValue,
                BackFace = new DepthStencilOperationDescription
                {
                    Comparison = Comparison.Equal,
                    DepthFailOperation = StencilOperation.Keep,
                    FailOperation = StencilOperation.Keep,
                    PassOperation = StencilOperation.Increment
                },
                FrontFace = new DepthStencilOperationDescription
                {
                    Comparison = Comparison.Equal,
                    DepthFailOperation = StencilOperation.Keep,
                    FailOperation = StencilOperation.Keep,
                    PassOperation = StencilOperation.Increment
                }
            };

            // Where the stored value equals the reference, the stencil value is incremented. With
            // reference 3, a stored 3 becomes 4, so a second draw over the same pixel with
            // reference 3 fails the test and leaves it at 4.
            defaultStates[(int)DepthStencilStatePreset.StencilReferenceValueReadOnlyNegatedZero] = new DepthStencilState(device, description);  // 11
        }

        /// <summary>
        /// Gets a default depth stencil state.
        /// </summary>
        /// <param name="preset">Abstract identifier of the state.</param>
        /// <returns>The depth stencil state.</returns>
        public DepthStencilState GetState(DepthStencilStatePreset preset)
        {
            // Unchecked lookup by preset value.
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The states released here include those held through CombinedRenderStates.
            Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
