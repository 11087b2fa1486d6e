/*
 * Keeps the per-frame light lists on the GPU: one dynamic structured buffer per light type (point,
 * spot, directional), each with a shader read view, and a constant buffer that holds the three
 * light counts. WriteFromCollector fills the buffers and counts from a LightCollector, Attach
 * binds the views to slots 82, 83 and 84 and the counts to constant buffer slot 10 for all stages,
 * and Detach unbinds the three views. The buffers are sized once in the constructor and reused
 * every frame.
 */
using System;
using System.Linq;
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using SeldaVik.Core.Graphics.Lights;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    /// <summary>
    /// Light buffer implement for <see cref="Direct3D11StandardSceneRenderer"/>.
    /// </summary>
    public class SceneLightBuffers : IDisposable
    {
        #region ConstantBufferData

        /// <summary>
        /// Field order sets the byte layout written to constant buffer slot 10, so shaders reading
        /// the counts must expect directional, point, spot in that order.
        /// </summary>
        private struct LightBufferData
        {
            public uint directionalLightCount;
            public uint pointLightCount;
            public uint spotLightCount;
        }

        #endregion // ConstantBufferData

        /// <summary>
        /// Each buffer is created with room for maxLightPerType elements, 512 by default.
        /// </summary>
        private DynamicStructuredBuffer pointLightsBuffer;
        private DynamicStructuredBuffer spotLightsBuffer;
        private DynamicStructuredBuffer directionalLightsBuffer;

        /// <summary>
        /// Acquired once from their buffers in the constructor and kept for every later Attach.
        /// </summary>
        private StructuredBufferReadView pointLightsBufferView;
        private StructuredBufferReadView spotLightsBufferView;
        private StructuredBufferReadView directionalLightsBufferView;

        private DynamicConstantBuffer lightCount;

        /// <summary>
        /// Creates a new instance of <see cref="SceneLightBuffers"/>.
        /// </summary>
        /// <param name="graphicsDevice">The linked graphics device.</param>
        /// <param name="maxLightPerType">Maximum light buffer size.</param>
        public SceneLightBuffers(Direct3D11GraphicsDevice graphicsDevice,  int maxLightPerType = 512)
        {
            // Every light type gets the same capacity.
            pointLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<PointLight>(maxLightPerType);
            spotLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<SpotLight>(maxLightPerType);
            directionalLightsBuffer = graphicsDevice.ResourceFactory.CreateDynamicStructuredBuffer<DirectionalLight>(maxLightPerType);

            pointLightsBufferView = pointLightsBuffer.AcquireReadView();
            spotLightsBufferView = spotLightsBuffer.AcquireReadView();
            directionalLightsBufferView = directionalLightsBuffer.AcquireReadView();

            lightCount = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<LightBufferData>();
        }

        /// <summary>
        /// Attarch the light gpu buffers.
        /// </summary>
        /// <param name="graphicsContext">The graphics context for the attachment.</param>
        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            // These slot numbers must stay the same as in Detach: 82 directional, 83 point, 84
            // spot.
            graphicsContext.ResourceBindings.AttachBufferReadView(pointLightsBufferView, 83, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(spotLightsBufferView, 84, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(directionalLightsBufferView, 82, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachConstantBuffer(lightCount, 10, ResourceBindingStageFlags.All);
        }

        /// <summary>
        /// Writes the collected lights to the light gpu buffers.
        /// </summary>
        /// <param name="graphicsContext">The graphics context for the write.</param>
        /// <param name="lightCollector">The collected lights.</param>
        public void WriteFromCollector(Direct3D11GraphicsContext graphicsContext, LightCollector lightCollector)
        {
            // Only the first Count elements of each collector's backing array are written; entries
            // past Count are not sent.
            graphicsContext.WriteStructuredBuffer<PointLight>(pointLightsBuffer, lightCollector.PointLights.InternalArray, lightCollector.PointLights.Count);
            graphicsContext.WriteStructuredBuffer<SpotLight>(spotLightsBuffer, lightCollector.SpotLights.InternalArray, lightCollector.SpotLights.Count);
            graphicsContext.WriteStructuredBuffer<DirectionalLight>(directionalLightsBuffer, lightCollector.DirectionalLights.InternalArray, lightCollector.DirectionalLights.Count);

            // The buffers keep their full capacity, so these counts tell shaders how many entries
            // are valid; with 2 point lights collected, 2 point entries are written and
            // pointLightCount is 2.
            var lBufferData = new LightBufferData
            {
                directionalLightCount = (uint)lightCollector.DirectionalLights.Count,
                pointLightCount = (uint)lightCollector.PointLights.Count,
                spotLightCount = (uint)lightCollector.SpotLights.Count
            };

            graphicsContext.WriteConstantBuffer(lightCount, ref lBufferData);
        }

        /// <summary>
        /// Cleans up the light buffers.
        /// </summary>
        /// <param name="graphicsContext">The graphics context for the cleanup.</param>
        public void Detach(Direct3D11GraphicsContext graphicsContext)
        {
            // Only the three read views are unbound; the count constant buffer at slot 10 stays
            // attached.
            graphicsContext.ResourceBindings.DetachResourceReadView(83, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.DetachResourceReadView(84, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.DetachResourceReadView(82, ResourceBindingStageFlags.All);
        }

        /// <summary>
        /// Disposes the light buffers.
        /// </summary>
        public void Dispose()
        {
            // Each buffer and each view is disposed on its own, with SafeDispose taking the field
            // by reference.
            Utilities.SafeDispose(ref this.pointLightsBuffer);
            Utilities.SafeDispose(ref this.spotLightsBuffer);
            Utilities.SafeDispose(ref this.directionalLightsBuffer);
            Utilities.SafeDispose(ref this.pointLightsBufferView);
            Utilities.SafeDispose(ref this.spotLightsBufferView);
            Utilities.SafeDispose(ref this.directionalLightsBufferView);
            Utilities.SafeDispose(ref this.lightCount);
        }
    }
}
