/*
 * Unbinds state from a Direct3D 11 device context: the shaders of the graphics stages,
 * shader-resource views on the graphics and compute stages, compute unordered-access views, and
 * the output merger's render targets and depth-stencil view. Each method binds null, or an array
 * of null views starting at slot 0, so whatever was bound is released without other pipeline state
 * being changed. The static arrays hold only nulls and are shared by every call, and the shown
 * code never writes to them.
 */
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class DeviceContextExtensionMethods
    {
        /// <summary>
        /// Eight entries match the number of simultaneous render targets Direct3D 11 allows, so one
        /// call empties every slot.
        /// </summary>
        private readonly static RenderTargetView[] nullTargetViews = new RenderTargetView[8];
        /// <summary>
        /// 128 entries match the Direct3D 11 per-stage shader-resource slot count, so one call
        /// clears every input slot of a stage.
        /// </summary>
        private readonly static ShaderResourceView[] nullShaderViews = new ShaderResourceView[128];
        private readonly static UnorderedAccessView[] nullUnorderedViews = new UnorderedAccessView[64];
        private readonly static int[] defaultInitialCounts = new int[64];

        /// <summary>
        /// Covers the five graphics stages only; a bound compute shader stays set.
        /// </summary>
        public static void ClearPipelineShaders(this DeviceContext deviceContext)
        {
            deviceContext.VertexShader.Set(null);
            deviceContext.HullShader.Set(null);
            deviceContext.DomainShader.Set(null);
            deviceContext.GeometryShader.Set(null);

            deviceContext.PixelShader.Set(null);
        }

        public static void ClearComputeWriteViews(this DeviceContext deviceContext, Device device)
        {
            int max;
            FeatureLevel featureLevel = device.FeatureLevel;

            // Chooses how many UAV slots to null from the feature level: 1 for 10_1, 8 for 11_0,
            // and 64 for any other level.
            if (featureLevel == FeatureLevel.Level_10_1)
            {
                max = 1;
            }
            else if (featureLevel == FeatureLevel.Level_11_0)
            {
                max = 8;
            }
            else
            {
                max = 64;
            }

            if (max > 0)
            {
                // Passes only as many null views as the feature level supports.
                deviceContext.ComputeShader.SetUnorderedAccessViews(0, new UnorderedAccessView[max], new int[max]);
            }
        }

        public static void ClearComputeReadViews(this DeviceContext deviceContext)
        {
            deviceContext.ComputeShader.SetShaderResources(0, nullShaderViews);
        }

        public static void ClearPipelineReadViews(this DeviceContext deviceContext)
        {
            deviceContext.VertexShader.SetShaderResources(0, nullShaderViews);
            deviceContext.HullShader.SetShaderResources(0, nullShaderViews);
            deviceContext.DomainShader.SetShaderResources(0, nullShaderViews);
            deviceContext.GeometryShader.SetShaderResources(0, nullShaderViews);
            deviceContext.PixelShader.SetShaderResources(0, nullShaderViews);
        }

        public static void ClearRenderTargetsAndDepthStencil(this DeviceContext deviceContext)
        {
            // Passing null for the depth-stencil view together with eight null targets unbinds the
            // depth buffer and every render-target slot in one call.
            deviceContext.OutputMerger.SetRenderTargets(null, nullTargetViews);
        }
    }
}
