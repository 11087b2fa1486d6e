/*
 * Builds four render states, each pairing a blend preset with a stencil-only test. Each state
 * clones a device preset and gets its own newly created depth-stencil state, made from one shared
 * description with depth testing off and stencil writes masked out. The glow state is created only
 * after that description's comparison and read mask have been changed. Dispose releases only those
 * depth-stencil states.
 */
using System;
using SharpDX;
using SharpDX.Mathematics.Interop;
using static SeldaVik.Core.Utilities;
using DepthStencil = SharpDX.Direct3D11.DepthStencilStateDescription;
using SeldaVik.Core.Graphics;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class StencilTestStates : IDisposable
    {
        private RenderState noBlendWithUnlit;
        private RenderState noBlendWithUnlitDisabled;
        private RenderState additiveWithUnlitDisabled;
        private RenderState glowPassEnabled;

        public RenderState NoBlendUnlit => noBlendWithUnlit;
        public RenderState NoBlendLit => noBlendWithUnlitDisabled;
        public RenderState AdditiveLit => additiveWithUnlitDisabled;
        public RenderState GlowPassEnabled => glowPassEnabled;

        public StencilTestStates( Direct3D11GraphicsDevice graphicsDevice )
        {
            #region unlit

            noBlendWithUnlit = graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.Default3d ).Clone();

            
            noBlendWithUnlitDisabled =
                graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.Default3d ).Clone();
            
            additiveWithUnlitDisabled =
                graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.AddAll ).Clone();

            
            
            glowPassEnabled = graphicsDevice.RenderStates.Combined.GetState( RenderStatePreset.AddAll ).Clone();
            
            #endregion

            // Bits read from the stencil buffer by the three states other than glow; only these
            // bits take part in their Equal test.
            StencilMaterialBits litMask = 
                StencilMaterialBits.PixelWrite
                |StencilMaterialBits.NoShading
                ;

            // Direct3D passes the stencil test when (reference & read mask) compares true against
            // (stored value & read mask). Here both faces use Equal and keep the stored value on
            // every outcome, and with a zero write mask the buffer is never changed.
            DepthStencil stencilConfig = new DepthStencil
            {
                BackFace = new SharpDX.Direct3D11.DepthStencilOperationDescription
                {
                    Comparison = SharpDX.Direct3D11.Comparison.Equal,
                    DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Keep,
                    FailOperation = SharpDX.Direct3D11.StencilOperation.Keep,
                    PassOperation = SharpDX.Direct3D11.StencilOperation.Keep
                },
                FrontFace = new SharpDX.Direct3D11.DepthStencilOperationDescription
                {
                    Comparison = SharpDX.Direct3D11.Comparison.Equal,
                    DepthFailOperation = SharpDX.Direct3D11.StencilOperation.Keep,
                    FailOperation = SharpDX.Direct3D11.StencilOperation.Keep,
                    PassOperation = SharpDX.Direct3D11.StencilOperation.Keep
                },
                DepthComparison = SharpDX.Direct3D11.Comparison.Always,
                DepthWriteMask = SharpDX.Direct3D11.DepthWriteMask.Zero,
                IsDepthEnabled = false ,
                IsStencilEnabled =  true ,
                StencilReadMask = (byte)litMask ,
                StencilWriteMask = default,
            };

            
            
            
            
            var device = (Device)graphicsDevice;
            
            // Both lit states use reference 1, so under the same mask they accept the same pixels
            // and differ only in their blend preset.
            noBlendWithUnlitDisabled.DepthStencil = new SharpDX.Direct3D11.DepthStencilState(device , stencilConfig );
            noBlendWithUnlitDisabled.DepthStencilReference = 1;
            
            additiveWithUnlitDisabled.DepthStencil = new SharpDX.Direct3D11.DepthStencilState(device , stencilConfig );
            additiveWithUnlitDisabled.DepthStencilReference = 1;
            
            
            
            // The unlit state uses the mask bits themselves as its reference, so it passes only
            // where every masked bit of the stored value is set.
            noBlendWithUnlit.DepthStencil = new SharpDX.Direct3D11.DepthStencilState(device , stencilConfig );
            noBlendWithUnlit.DepthStencilReference = (int)litMask;
            
            
            // The description is a value read when each state is created, so changing it here
            // affects only the glow state.
            stencilConfig.BackFace.Comparison = SharpDX.Direct3D11.Comparison.NotEqual ;
            stencilConfig.FrontFace.Comparison = SharpDX.Direct3D11.Comparison.NotEqual;
            stencilConfig.StencilReadMask = 8;
                
            glowPassEnabled.DepthStencil = new SharpDX.Direct3D11.DepthStencilState(device , stencilConfig ); 
            // NotEqual with read mask and reference both 8 passes where that bit of the stored
            // value is clear. For example, stored 0x0C masks to 8 and fails, while stored 0x04
            // masks to 0 and passes.
            glowPassEnabled.DepthStencilReference = 8;
        }

        public void Dispose()
        {
            noBlendWithUnlit.DepthStencil?.Dispose();
            noBlendWithUnlitDisabled.DepthStencil?.Dispose();
            additiveWithUnlitDisabled.DepthStencil?.Dispose();
            glowPassEnabled.DepthStencil?.Dispose();
        }
    }
}
