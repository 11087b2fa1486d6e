/*
 * Draws image based environment lighting in the deferred lighting pass: the environment texture
 * and an optional irradiance texture are bound at pixel slots 80 and 81 with a linear wrap sampler
 * at slot 15, and one triangle is drawn with the environment pipeline chosen by whether irradiance
 * is present. SetResources must run before Execute.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11.RenderScene
{
    /// <summary>
    /// A render command for an image based environment map.
    /// </summary>
    public sealed class EnvironmentMapRenderCommand : IGraphicsCommand, IDisposable
    {
        #region Fields

        private DefferedLightsShaders lightShaders;
        private ResourceBindingTable resourceTable;
        private DefferedRenderState defferedState;
        /// <summary>
        /// Picks the pipeline variant in Execute and is set only by SetResources.
        /// </summary>
        private bool irradiance_enabled;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="EnvironmentMapRenderCommand"/>.
        /// </summary>
        public EnvironmentMapRenderCommand(Direct3D11GraphicsDevice graphicsDevice, DefferedLightsShaders lightShaders, 
                                           DefferedRenderState defferedState)
        {
            this.lightShaders = lightShaders;
            this.defferedState = defferedState;
            var tableBuilder = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(slot: 80, count: 2, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(slot: 15, count: 1, ResourceBindingStageFlags.Pixel);

            resourceTable = tableBuilder.Build();
            resourceTable.SetSampler(0, 0, graphicsDevice.RenderStates.Sampler.GetState(Core.Graphics.SamplerStatePreset.LinearWrap).NativePointer);
        }

        /// <inheritdoc/>
        public string Name => "Environment Map";

        /// <inheritdoc/>
        public void SetResources(Texture2dReadView environment, Texture2dReadView irradiance)
        {
            // Reset on each call, so a null irradiance after an earlier non-null one selects the
            // variant without irradiance.
            irradiance_enabled = false;

            resourceTable.SetShaderResource(0, 0, environment.View.NativePointer);

            if (irradiance != null)
            {
                // Index 1 in the two-entry range starting at slot 80, which is slot 81.
                resourceTable.SetShaderResource(0, 1, irradiance.View.NativePointer);
                irradiance_enabled = true;
            }
        }

        /// <inheritdoc/>
        public void Execute(Direct3D11GraphicsContext graphicsContext)
        {
            // The deferred state is applied before the table is bound and restored after it is
            // unbound, so the steps nest.
            defferedState.Apply(graphicsContext);
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            graphicsContext.SetPipelineState(lightShaders.Environment(irradiance_enabled));
            graphicsContext.DrawPoints(3, 0);
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
            defferedState.Restore(graphicsContext);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Only the table is disposed; the light shaders and deferred state passed in are not
            // released here.
            resourceTable.Dispose();
        }

        #endregion // Constructor
    }

}
