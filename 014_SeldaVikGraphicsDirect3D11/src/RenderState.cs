using System;
using SharpDX;
using SeldaVik.Core.Graphics;
using D3D11 = SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// The blend, rasterizer and depth stencil states applied together to the output merger and
    /// rasterizer stages. The state objects are only borrowed: a render state never disposes them.
    /// </summary>
    public class RenderState
    {
        public D3D11.BlendState Blend { get; set; }

        /// <summary>
        /// Used by blend states that read the blend factor; white by default, as in Direct3D 11.
        /// </summary>
        public Color4 BlendFactor { get; set; } = Color4.White;

        public D3D11.RasterizerState Rasterizer { get; set; }

        public D3D11.DepthStencilState DepthStencil { get; set; }

        /// <summary>
        /// The stencil reference value used together with DepthStencil.
        /// </summary>
        public int DepthStencilReference { get; set; }

        /// <summary>
        /// No blending, back faces culled, depth tested and written.
        /// </summary>
        public static RenderState Default(BlendStates blendStates, RasterizerStates rasterizerStates, DepthStencilStates depthStencilStates)
        {
            return new RenderState()
            {
                Blend = blendStates.GetState(BlendStatePreset.NoBlending),
                Rasterizer = rasterizerStates.GetState(RasterizerStatePreset.BackCull),
                DepthStencil = depthStencilStates.GetState(DepthStencilStatePreset.LessEqualReadWrite)
            };
        }

        /// <summary>
        /// A copy sharing the same state objects.
        /// </summary>
        public RenderState Clone()
        {
            return (RenderState)MemberwiseClone();
        }

        public void Apply(D3D11.DeviceContext context)
        {
            context.OutputMerger.SetBlendState(Blend, BlendFactor, -1);
            context.OutputMerger.SetDepthStencilState(DepthStencil, DepthStencilReference);
            context.Rasterizer.State = Rasterizer;
        }
    }
}
