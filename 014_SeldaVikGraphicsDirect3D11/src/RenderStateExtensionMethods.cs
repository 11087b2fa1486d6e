using System;
using System.Diagnostics.Contracts;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A collection of render state settings
    /// </summary>
    public static class RenderStateExtensionMethods
    {
        /// <summary>
        /// Creates a new renderState with a different Rasterizer
        /// </summary>
        public static RenderState WithRasterizer(this RenderState renderState, D3D11.RasterizerState rasterizerState)
        {
            // Fields are set on the clone only; renderState itself is never written.
            var clone = renderState.Clone();
            clone.Rasterizer = rasterizerState;
            return clone;
        }

        /// <summary>
        /// Creates a new renderState with a different DepthStencil state
        /// </summary>
        public static RenderState WithDepthStencil(this RenderState renderState, D3D11.DepthStencilState depthStencilState)
        {
            // The clone keeps whatever DepthStencilReference renderState had.
            var clone = renderState.Clone();
            clone.DepthStencil = depthStencilState;
            return clone;
        }

        /// <summary>
        /// Creates a new renderState with a different DepthStencil state
        /// </summary>
        public static RenderState WithDepthStencil(this RenderState renderState, D3D11.DepthStencilState depthStencilState, Int32 depthStencilReference)
        {
            // The reference is the stencil value used together with this depth-stencil state, so
            // both change in one clone.
            var clone = renderState.Clone();
            clone.DepthStencil = depthStencilState;
            clone.DepthStencilReference = depthStencilReference;
            return clone;
        }

        /// <summary>
        /// Creates a new renderState with a different Blend state
        /// </summary>
        public static RenderState WithBlend(this RenderState renderState, D3D11.BlendState blendState)
        {
            // The clone keeps the blend factor of renderState. Use the overload with blendFactor
            // to change both together.
            var clone = renderState.Clone();
            clone.Blend = blendState;
            return clone;
        }

        /// <summary>
        /// Creates a new renderState with a different Blend state
        /// </summary>
        public static RenderState WithBlend(this RenderState renderState, D3D11.BlendState blendState, SharpDX.Color4 blendFactor)
        {
            var clone = renderState.Clone();
            clone.Blend = blendState;
            clone.BlendFactor = blendFactor;
            return clone;
        }
    }
}
