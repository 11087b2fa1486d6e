/*
 * Creates three Direct3D 11 depth-stencil states from a device at construction, returns them by
 * preset index, and releases them together in Dispose. All three reuse one description whose
 * fields are set again before each creation, with stencil testing off in every case.
 */
using System;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class holds a list of default DepthStencil state objects.
    /// DON'T FORGET TO CALL DISPOSE() ON THIS OBJECT!
    /// </summary>
    public class DepthStencilStates : IDisposable
    {
        D3D11.DepthStencilState[] defaultStates;

        public DepthStencilStates(D3D11.Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // One slot per DepthStencilStatePreset value as cast in GetState; a value above 2
            // throws IndexOutOfRangeException there.
            defaultStates = new D3D11.DepthStencilState[3];

            var description = new D3D11.DepthStencilStateDescription();
            description.IsDepthEnabled = true;
            // Preset 0 passes a pixel only if its depth is less than the stored one, and passing
            // pixels write their depth. For example, 0.4 against 0.6 passes and stores 0.4, while
            // 0.6 against 0.6 fails.
            description.DepthComparison = D3D11.Comparison.Less;
            description.DepthWriteMask = D3D11.DepthWriteMask.All;
            description.IsStencilEnabled = false;
            // Stencil is disabled, so these default face operations are not consulted.
            description.FrontFace = new D3D11.DepthStencilOperationDescription();
            description.BackFace = new D3D11.DepthStencilOperationDescription();
            defaultStates[0] = new D3D11.DepthStencilState(device, description);

            description.IsDepthEnabled = true;
            // Preset 1 keeps the test on, but Always lets every pixel pass and the Zero mask
            // leaves the depth buffer unchanged, so draws ignore what is in front without
            // disturbing later depth tests.
            description.DepthComparison = D3D11.Comparison.Always;
            description.DepthWriteMask = D3D11.DepthWriteMask.Zero;
            description.IsStencilEnabled = false;
            description.FrontFace = new D3D11.DepthStencilOperationDescription();
            description.BackFace = new D3D11.DepthStencilOperationDescription();
            defaultStates[1] = new D3D11.DepthStencilState(device, description);

            // Preset 2 turns depth testing off; with it off, Direct3D 11 neither tests nor writes
            // depth, so the comparison and mask set here have no effect.
            description.IsDepthEnabled = false;
            description.DepthComparison = D3D11.Comparison.Never;
            description.DepthWriteMask = D3D11.DepthWriteMask.Zero;
            description.IsStencilEnabled = false;
            description.FrontFace = new D3D11.DepthStencilOperationDescription();
            description.BackFace = new D3D11.DepthStencilOperationDescription();
            defaultStates[2] = new D3D11.DepthStencilState(device, description);
        }

        /// <summary>
        /// Returns the selected depth stencil state preset
        /// </summary>
        public SharpDX.Direct3D11.DepthStencilState GetState(DepthStencilStatePreset preset)
        {
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes all depth stencil states
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
