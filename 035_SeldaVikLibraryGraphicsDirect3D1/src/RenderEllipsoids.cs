/*
 * Draws Flex particles as ellipsoids into a render layer. Ellipsoids only stores the particle
 * reader, world matrix and smoothing choice, then returns a command. The command calls Draw later,
 * which uses whatever values were stored by the most recent Ellipsoids call. Draw binds four
 * particle buffers to the vertex shader and picks a pipeline variant that matches the position
 * format. It then draws one point per particle under the OIT geometry render state and unbinds the
 * buffers.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Core.Graphics;

using SeldaVik.Core.Graphics.Geometry;
using SharpDX.Direct3D;

using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SharpDX.Mathematics.Interop;
using SeldaVik.Graphics.Direct3D11.Particles;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RenderEllipsoids : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private FlexFluidRenderingShaders shaders;

        private RenderState renderState;

        private ParticleReader particleSystem;

        private bool useSmoothedPosition;

        private Matrix world;

        public RenderEllipsoids(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            // The shader collection is created with global storage and released again in Dispose.
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<FlexFluidRenderingShaders>(
                () =>
                {
                    return new FlexFluidRenderingShaders(this.graphicsDevice);
                }, SchaderCollectionStorage.Global);

            // The OIT geometry preset is looked up once and pushed around every draw.
            this.renderState = graphicsDevice.RenderStates.Combined.GetState(RenderStatePreset.OITGeometry);
        }

        [Metadata("flt.library.graphics.direct3d11.layers.flex.ellipsoids", "RenderEllipsoids", "Direct3D11", SubCategory = "Flex", Author = "daldetro", Help="")]
        [Operator(false)]
        public RenderLayerItem Ellipsoids(ParticleReader particleSystem, Matrix world, bool useSmoothedPosition = true)
        {
            // These fields are shared with Draw, which runs when the layer executes rather than
            // during this call.
            this.particleSystem = particleSystem;
            this.useSmoothedPosition = useSmoothedPosition;
            this.world = world;

            return RenderLayerItem.Command("Draw Ellipsoids", Draw);
        }

        private void Draw(RenderLayerContext layerContext)
        {
            if (particleSystem != null)
            {
                // Position with inverse mass, life and active indices are all required. If any of
                // them is missing, nothing is drawn.
                if (!particleSystem.HasAttribute(ParticleAttribute.Position_Inverse_Mass))
                {
                    return;
                }

                if (!particleSystem.HasAttribute(ParticleAttribute.Life))
                {
                    return;
                }

                if (!particleSystem.HasAttribute(ParticleAttribute.Active_Indices))
                {
                    return;
                }

                var graphicsConect = layerContext.GraphicsContext;

                layerContext.SetWorldMatrix(graphicsConect, ref world);

                var inputAttribute = ParticleAttribute.Internal_Position;

                // Smoothed positions are used only when they were requested and the reader
                // actually provides them; otherwise internal positions are used.
                if (useSmoothedPosition && particleSystem.HasAttribute(ParticleAttribute.SmoothedPosition))
                {
                    inputAttribute = ParticleAttribute.SmoothedPosition;
                }

                // Slots 0–3 hold, in order, the position source, position with inverse mass, life
                // and active indices. The shaders read them by those slots.
                graphicsConect.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(inputAttribute), 0, ResourceBindingStageFlags.VertexShaderResource);
                graphicsConect.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Position_Inverse_Mass), 1, ResourceBindingStageFlags.VertexShaderResource);
                graphicsConect.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Life), 2, ResourceBindingStageFlags.VertexShaderResource);
                graphicsConect.ResourceBindings.AttachBufferReadView(particleSystem.GetReadView(ParticleAttribute.Active_Indices), 3, ResourceBindingStageFlags.VertexShaderResource);

                // True selects the vertex shader variant compiled with POSITION_FLOAT4 set to 1,
                // which is used only for smoothed positions.
                graphicsConect.SetPipelineState(shaders.EllipsoidsPipelineState(inputAttribute == ParticleAttribute.SmoothedPosition));

                // No input layout and a point list: each particle is a point, and its data comes
                // from the bound buffers, not from vertex buffers.
                graphicsConect.AttachNullLayout(PrimitiveTopology.PointList);
                graphicsConect.PushState(renderState);
                particleSystem.DrawPoints(layerContext.GraphicsContext);
                graphicsConect.PopState();
                // Unbinds all four slots so that later passes do not see these buffers.
                graphicsConect.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.VertexShaderResource);
            }
        }

        /// <summary>
        /// Releases only the shader collection. The render state was taken from the device's preset
        /// table and is not released here.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.shaders);
        }
    }
}
