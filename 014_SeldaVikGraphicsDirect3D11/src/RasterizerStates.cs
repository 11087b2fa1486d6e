/*
 * Creates eight Direct3D 11 rasterizer states from one device by mutating a single description in
 * sequence, then returns them by preset index until Dispose releases them together. The slots are
 * filled out of index order (0, 1, 2, 7, 6, 3, 4, 5). Every state after index 2 inherits CullMode
 * None and depth clipping off from earlier steps, and any temporary change is undone before the
 * next state is built.
 */
using System;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class holds a list of default Rasterizer state objects.
    /// DON'T FORGET TO CALL DISPOSE() ON THIS OBJECT!
    /// </summary>
    public class RasterizerStates : IDisposable
    {
        D3D11.RasterizerState[] defaultStates;

        /// <summary>
        /// Constructs the holder class
        /// </summary>
        public RasterizerStates(D3D11.Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            // The array positions must match RasterizerStatePreset values, since GetState casts
            // the enum directly to an index.
            defaultStates = new D3D11.RasterizerState[8];

            // Base settings: solid fill, back faces culled, clockwise triangles treated as
            // front-facing, and depth clipping on. No depth bias, scissor, multisampling or line
            // antialiasing.
            D3D11.RasterizerStateDescription description = new D3D11.RasterizerStateDescription()
            {
                CullMode = D3D11.CullMode.Back,
                DepthBias = 0,
                DepthBiasClamp = 0.0f,
                FillMode = D3D11.FillMode.Solid,
                IsAntialiasedLineEnabled = false,
                IsDepthClipEnabled = true,
                IsFrontCounterClockwise = false,
                IsMultisampleEnabled = false,
                IsScissorEnabled = false,
                SlopeScaledDepthBias = 0.0f
            };

            defaultStates[0] = new D3D11.RasterizerState(device, description); //Indexing note in rasterizerStatePreset enum
            // Index 1 culls front faces instead, and index 2 culls none; everything else matches
            // index 0.
            description.CullMode = D3D11.CullMode.Front;
            defaultStates[1] = new D3D11.RasterizerState(device, description);
            description.CullMode = D3D11.CullMode.None;
            defaultStates[2] = new D3D11.RasterizerState(device, description);
            // Nothing below turns depth clipping back on, so it stays off for indices 7, 6, 3, 4
            // and 5.
            description.IsDepthClipEnabled = false;

            // Index 7 is no culling with depth clipping off. It is built before 3 to 6 so that
            // they start from the same settings.
            defaultStates[7] = new D3D11.RasterizerState(device, description);
            description.IsScissorEnabled = true;
            // Index 6 adds the scissor test to index 7. The next line turns scissor off again so
            // it does not carry into indices 3 to 5.
            defaultStates[6] = new D3D11.RasterizerState(device, description);
            description.IsScissorEnabled = false;

            description.FillMode = D3D11.FillMode.Wireframe;
            // Index 3 is wireframe with no culling and no depth clip; the fill mode goes back to
            // solid right after.
            defaultStates[3] = new D3D11.RasterizerState(device, description);
            description.FillMode = D3D11.FillMode.Solid;
            description.IsAntialiasedLineEnabled = true;
            // Index 4 is solid, no culling and no depth clip, with antialiased lines on. Index 5
            // swaps that flag for multisampling.
            defaultStates[4] = new D3D11.RasterizerState(device, description);
            description.IsAntialiasedLineEnabled = false;
            description.IsMultisampleEnabled = true;
            defaultStates[5] = new D3D11.RasterizerState(device, description);
        }

        /// <summary>
        /// Returns the selected rasterizer state preset
        /// </summary>
        public SharpDX.Direct3D11.RasterizerState GetState(RasterizerStatePreset preset)
        {
            return defaultStates[(int)preset];
        }

        /// <summary>
        /// Disposes all rasterizer states
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDisposeAll(defaultStates);
        }
    }
}
