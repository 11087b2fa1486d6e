/*
 * Supplies pipeline states for the threshold effect, pairing the shared full-screen-triangle
 * vertex shader with one pixel shader per combination of reference channel and threshold mode. All
 * combinations live in one flat array, which GetPipelineState indexes with the threshold mode
 * varying fastest.
 */
using System;
using SeldaVik.Core.Graphics;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;


using SharpDX;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    [ShaderCollection("Threshold", SchaderCollectionStorage.PreferShared)]
    public sealed class ThresholdShaders : IDisposable
    {
        public enum ReferenceChannel
        {
            Luminance, Alpha, Red, Green, Blue
        }
        public enum ThresholdMode
        {
            GreaterBinary, LowerBinary, GreaterSelf, LowerSelf
        }
        private const int ReferenceModeCount = 5;
        private const int ThresholdModeCount = 4;

        private const string baseEffectPath = "/fx/compositing/effects/";

        private Direct3D11GraphicsDevice graphicsDevice;

        private FullScreenTriangleShaders triShaders;

        /// <summary>
        /// Not assigned in this class; the two enum range attributes describe the REFERENCE_MODE
        /// and THRESHOLD_MODE combinations, 5 times 4, so the lookup expects 20 shaders in the
        /// array.
        /// </summary>
        [ShaderDescriptor(baseEffectPath + "/Threshold.fx", "PS_MultiChannel", ShaderByteCodeType.PixelShader)]
        [ShaderEnumMacroRange("REFERENCE_MODE", typeof(ReferenceChannel))]
        [ShaderEnumMacroRange("THRESHOLD_MODE", typeof(ThresholdMode))]
        PixelShaderResource[] pixelShaders_allchannels;

        public ThresholdShaders(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.triShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FullScreenTriangleShaders>();
        }

        public PipelineState GetPipelineState(ReferenceChannel referenceMode, ThresholdMode thresholdMode)
        {
            // Example: Alpha (1) with LowerSelf (3) gives 1 * 4 + 3 = 7; the largest index, Blue
            // with LowerSelf, is 4 * 4 + 3 = 19.
            int index = (int)referenceMode * ThresholdModeCount + (int)thresholdMode;
            return PipelineState.VSPS(triShaders.VS_FullScreenTriangle_Position_UV, pixelShaders_allchannels[index]);
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(triShaders);
            Utilities.SafeDisposeAll(pixelShaders_allchannels);
        }
    }
}
