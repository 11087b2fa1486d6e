/*
 * Lights the scene with point lights using one of three strategies chosen by Optimization. With
 * None it draws a single full-screen triangle. With Tiled it draws one point per light with the
 * tile data bound to the vertex stage. Any other value runs a compute shader over the render area
 * in 16x16 tiles that writes to an unordered-access texture. Each graphics path wraps its draw in
 * the shared DefferedRenderState's Apply and Restore.
 */
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public sealed class PointLightRenderCommand : IGraphicsCommand
    {
        private PipelineState pipelineState;
        private PipelineState pipelineStateClipQuad;
        private DefferedRenderState state;
        private ComputeShaderResource tileShader;
        private DynamicConstantBuffer tileDataBuffer;

        /// <summary>
        /// The caller sets these fields before Execute; LightCount is used only by the Tiled path,
        /// and RenderSize and TextureUnorderedView only by the compute path.
        /// </summary>
        public PointLightOptimization Optimization;
        public Size2 RenderSize;
        public Texture2dUnorderedView TextureUnorderedView;
        public int LightCount;

        public PointLightRenderCommand(
            PipelineState pipelineState, PipelineState pipelineStateClipQuad,
            ComputeShaderResource tileShader, DynamicConstantBuffer tileDataBuffer, DefferedRenderState state)
        {
            this.pipelineState = pipelineState;
            this.pipelineStateClipQuad = pipelineStateClipQuad;
            this.state = state;
            this.tileShader = tileShader;
            this.tileDataBuffer = tileDataBuffer;
        }

        public string Name
        {
            get { return "Point Lights"; }
        }

        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            if (Optimization == PointLightOptimization.None)
            {
                state.Apply(graphicsContext);

                // No tiling
                graphicsContext.SetPipelineState(pipelineState);
                // Three vertices under the current triangle-list layout form one full-screen
                // triangle, so the pixel shader runs once per screen pixel for all lights.
                graphicsContext.DrawPoints(3, 0);

                state.Restore(graphicsContext);
            }
            else if (Optimization == PointLightOptimization.Tiled)
            {
                state.MarkPass();
                state.Apply(graphicsContext);

                graphicsContext.ResourceBindings.AttachConstantBuffer(this.tileDataBuffer, 0, ResourceBindingStageFlags.Vertex);
                graphicsContext.SetPipelineState(pipelineStateClipQuad);

                // Switching to a point list makes each of the LightCount vertices one primitive,
                // one per light.
                graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.PointList);
                graphicsContext.DrawPoints(LightCount, 0);

                state.Restore(graphicsContext);

                // Resets the topology to the triangle list that the full-screen draws in this
                // renderer expect.
                graphicsContext.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            }
            else
            {
                graphicsContext.SetComputeState(tileShader);

                graphicsContext.ResourceBindings.AttachConstantBuffer(this.tileDataBuffer, 0, ResourceBindingStageFlags.Compute);
                // Pushing the null frame buffer unbinds all render targets before the compute
                // shader writes through its unordered view.
                graphicsContext.PushFrameBuffer(FrameBufferView.Null);
                graphicsContext.ResourceBindings.AttachComputeTextureWriteView(this.TextureUnorderedView, 0);
                // Threads are grouped in 16x16 tiles over RenderSize; for example, a
                // 1920-pixel-wide target gives 120 tile columns.
                graphicsContext.DispatchXY(RenderSize, new Size2(16, 16));
                graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
                graphicsContext.PopFrameBuffer();

                state.MarkPass();
            }
        }
    }
}
