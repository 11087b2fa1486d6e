/*
 * Draws a geometry in one constant color. The constructor gets the shader collection, its pipeline
 * and the binding context that geometry is attached against. It also creates a Color4 constant
 * buffer and a binding table that places the buffer at pixel-stage slot 0. Draw attaches the
 * geometry, pushes an optional render state, sets the pipeline and world matrix, writes the color
 * with alpha scaled by layer opacity, binds the table, draws, and restores the state. Dispose
 * releases the shader collection, buffer and table.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.LayerRenderer
{
    /// <summary>
    /// GPU-side Solid color
    /// </summary>
    public class SolidColor : System.IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GeometryBindingContext bindingContext;
        private PipelineState pipeline;
        private DynamicConstantBuffer colorBuffer;
        private ResourceBindingTable bindingTable;
        SolidColorShaders shaders;

        /// <summary>
        /// Creates solid color material.
        /// </summary>
        public SolidColor(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new System.ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SolidColorShaders>();
            // GetPipelineState also returns the binding context that Draw needs for
            // TryAttachGeometry.
            pipeline = this.shaders.GetPipelineState(out this.bindingContext);
            colorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Color4>();
            // The table is built once. Each draw rewrites the content of the same buffer rather
            // than rebinding a new one.
            bindingTable = new ResourceBindingTableBuilder().
                AddStaticConstantBufferEntry(colorBuffer.NativePointer, 0, 
                ResourceBindingStageFlags.Pixel).
                Build();
        }
        /// <summary>
        /// Draws a geometry with a given transform and constant color
        /// </summary>
        public void Draw(RenderLayerContext layerContext, RenderState renderState, Geometry geometry, Matrix transform, Color4 color)
        {
            // A null geometry, or one that fails to attach, draws nothing and pushes no state.
            if (geometry != null)
            {
                var context = layerContext.GraphicsContext;

                if (context.TryAttachGeometry(geometry, bindingContext))
                {
                    if (renderState != null)
                    {
                        context.PushState(renderState);
                    }

                    context.SetPipelineStateRef(ref pipeline);
                    layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref transform);

                    Color4 value = color;
                    // Only alpha is scaled. For example, alpha 0.8 with layer opacity 0.5 writes
                    // 0.4, and RGB stays unchanged.
                    value.Alpha *= layerContext.Opacity;
                    unsafe
                    {
                        // 16 bytes is the four floats of a Color4. The address of the local copy
                        // is passed, so the caller's color is not changed.
                        context.WriteConstantBufferIntPtr(colorBuffer, &value, 16);
                    }
                    context.ResourceBindings.AttachTable(ref bindingTable);

                    geometry.Draw(context);

                    // The state is popped only if it was pushed, which keeps the state stack
                    // balanced.
                    if (renderState != null)
                    {
                        context.PopState();
                    }
                }
            }
        }

        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            SeldaVik.Core.Utilities.SafeDispose(ref colorBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref bindingTable);
        }
    }
}
