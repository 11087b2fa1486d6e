using System;
using Core = SeldaVik.Core.Graphics;
using D3D = SharpDX.Direct3D;
using D3D11 = SharpDX.Direct3D11;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class holds preset render states. Useful for if you want to do a certain blending without having to do 
    /// much rendering configuration, or having to define the renderstate every single time you want to render
    /// something.
    /// </summary>
    public class RenderStatePresets : IDisposable
    {
        private BlendStates blendStates;
        private RasterizerStates rasterizerStates;
        private DepthStencilStates depthStencilStates;
        private SamplerStates samplerStates;

        private CombinedRenderStates combinedStates;
        private LogicalBlendStates logicalStates;

        /// <summary>
        /// Built once in the constructor; Default always returns this same value.
        /// </summary>
        private RenderState defaultState;

        /// <summary>
        /// The default render state, no blending, solid, culling, depth test and write are on
        /// </summary>
        public RenderState Default
        {
            get { return defaultState; }
        }

        /// <summary>
        /// Returns the blend state holder
        /// </summary>
        public BlendStates Blend
        {
            get { return blendStates; }
        }

        /// <summary>
        /// Returns the rasterizer state holder
        /// </summary>
        public RasterizerStates Rasterizer
        {
            get { return rasterizerStates; }
        }

        /// <summary>
        /// Returns the depth stencil state holder
        /// </summary>
        public DepthStencilStates DepthStencil
        {
            get { return depthStencilStates; }
        }

        /// <summary>
        /// Returns the sampler state holder
        /// </summary>
        public SamplerStates Sampler
        {
            get { return samplerStates; }
        }

        /// <summary>
        /// Returns the combined render state holder
        /// </summary>
        public CombinedRenderStates Combined
        {
            get { return combinedStates; }
        }

        /// <summary>
        /// Returns the logical state bending holder
        /// </summary>
        public LogicalBlendStates LogicalStates
        {
            get { return logicalStates; }
        }

        /// <summary>
        /// Constructs the class and all it's default render states
        /// </summary>
        public RenderStatePresets(D3D11.Device1 device)
        {
            // The holders that take D3D11.Device accept this Device1 because it derives from
            // Device.
            logicalStates = new LogicalBlendStates(device);
            blendStates = new BlendStates(device);
            rasterizerStates = new RasterizerStates(device);
            samplerStates = new SamplerStates(device);
            depthStencilStates = new DepthStencilStates(device);

            // The combined states and the default render state are built from the holders' state
            // objects. The holders must therefore exist first, and these two become invalid once
            // the holders are disposed.
            combinedStates = new CombinedRenderStates(blendStates, rasterizerStates, depthStencilStates);
            defaultState = RenderState.Default(blendStates, rasterizerStates, depthStencilStates);
        }

        /// <summary>
        /// Disposes all default state holders. After calling this, all states will be invalid
        /// </summary>
        public void Dispose()
        {
            // All holders are assigned together in the constructor, so blendStates alone serves as
            // the check for the whole set.
            if (blendStates != null)
            {
                SeldaVik.Core.Utilities.SafeDispose(ref logicalStates);
                SeldaVik.Core.Utilities.SafeDispose(ref blendStates);
                SeldaVik.Core.Utilities.SafeDispose(ref rasterizerStates);
                SeldaVik.Core.Utilities.SafeDispose(ref samplerStates);
                SeldaVik.Core.Utilities.SafeDispose(ref depthStencilStates);
            }
        }
    }
}
