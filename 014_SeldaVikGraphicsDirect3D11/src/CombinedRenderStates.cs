/*
 * Bundles a blend, a rasterizer and a depth-stencil state from the three preset collections into
 * seven RenderState entries, and returns them by RenderStatePreset. The entries only reference
 * states owned by those collections, and this class has no Dispose. The collections must therefore
 * outlive every use of these entries.
 */
using System;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Collection of combined render state settings.
    /// In this collection each combined render tate uses one of the specified states
    /// or a combination of them.
    /// </summary>
    public class CombinedRenderStates
    {
        /// <summary>
        /// Indexed by the integer value of RenderStatePreset.
        /// </summary>
        private RenderState[] defaultStates;

        /// <summary>
        /// Creates a collection of combined render state settings.
        /// </summary>
        /// <param name="blendStates">Collection of default blend states.</param>
        /// <param name="rasterizerStates">Collection of default rasterizer states.</param>
        /// <param name="depthStencilStates">Collection of default depth stencil states.</param>
        public CombinedRenderStates(
            BlendStates blendStates, 
            RasterizerStates rasterizerStates, 
            DepthStencilStates depthStencilStates)
        {
            // All three collections are checked before any lookup, so a null argument fails before
            // any entry is built.
            if (blendStates == null)
            {
                throw new ArgumentNullException("blendStates");
            }
            if (rasterizerStates == null)
            {
                throw new ArgumentNullException("rasterizerStates");
            }
            if (depthStencilStates == null)
            {
                throw new ArgumentNullException("depthStencilStates");
            }

            // Seven slots for the seven assignments below; their order does not matter, because
            // each assignment writes its own index.
            defaultStates = new RenderState[7];

            // Opaque 3D: no blending, back faces culled, and depth tested with LessEqual and
            // written.
            defaultStates[(int)RenderStatePreset.Default3d /* 0 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.NoBlending),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.BackCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.LessEqualReadWrite)
            };

            // Same as Default3d, except that no faces are culled.
            defaultStates[(int)RenderStatePreset.NoCulling /* 6 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.NoBlending),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.NoCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.LessEqualReadWrite)
            };

            // 2D drawing: Normal alpha blending, no culling and no depth test, so later draws land
            // over earlier ones.
            defaultStates[(int)RenderStatePreset.Default2d /* 2 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.Normal),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.NoCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.Disabled)
            };

            // Blends like Default2d but keeps back-face culling and tests depth without writing
            // it. Blended surfaces are hidden behind opaque geometry but do not hide one another.
            defaultStates[(int)RenderStatePreset.Transparent3d /* 1 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.Normal),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.BackCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.LessEqualReadOnly)
            };

            // Default2d without blending, so the shader output overwrites the target.
            defaultStates[(int)RenderStatePreset.Solid2d /* 3 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.NoBlending),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.NoCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.Disabled)
            };

            // Additive blending with culling and depth off, so every covered pixel is summed in.
            defaultStates[(int)RenderStatePreset.AddAll /* 4 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.Additive),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.NoCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.Disabled)
            };

            // Default3d with depth writes off; depth is still tested.
            defaultStates[(int)RenderStatePreset.Default3dReadonly /* 5 */] = new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.NoBlending),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.BackCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.LessEqualReadOnly)
            };
        }

        /// <summary>
        ///  Gets the state for a combined render state settings.
        /// </summary>
        /// <param name="preset">Abstract identifier of the state.</param>
        /// <returns></returns>
        public RenderState GetState(RenderStatePreset preset)
        {
            // Unchecked array lookup; a preset outside the seven filled indices throws.
            return defaultStates[(int)preset];
        }
    }
}
