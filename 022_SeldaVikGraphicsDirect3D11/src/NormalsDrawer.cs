namespace SeldaVik.Graphics.Direct3D11
{
    using System;

    using SharpDX;

    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Graphics;

    /// <summary>
    /// Draws entity normals
    /// </summary>
    public class NormalsDrawer
    {
        /// <summary>
        /// Rendering device
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Shaders collection for normals renderer
        /// </summary>
        private NormalsShaders normalsShaders;

        /// <summary>
        /// Normals coordinate mapping
        /// </summary>
        /// <remarks>
        /// World - no mapping, normals are drawn in world space
        /// 
        /// Object - mapping in entity's object space
        /// 
        /// ObjectPositive - mapping in entity's object space [-1.0f...1.0f] mapped to [0.0f ... 1.0f]
        /// </remarks>
        public NormalSpace NormalSpace;

        /// <summary>
        /// Draws normals in range 0.0f...1.0f
        /// </summary>
        public bool NormalizeZeroOne = true;

        /// <summary>
        /// Requires a device; the shader collection is stored as given and is only dereferenced
        /// when drawing.
        /// </summary>
        public NormalsDrawer(Direct3D11GraphicsDevice graphicsDevice, NormalsShaders normalsShaders)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;
            this.normalsShaders = normalsShaders;
        }

        /// <summary>
        /// Draws one geometry with the pipeline chosen by NormalSpace and NormalizeZeroOne; a null
        /// geometry draws nothing.
        /// </summary>
        public void Draw(LayerRenderer.RenderLayerContext layerContext, Geometry geometry, ref Matrix worldMatrix)
        {
            if (geometry == null)
            {
                return;
            }

            var context = layerContext.GraphicsContext;

            GeometryBindingContext bindingContext;
            // The pipeline state also yields the binding context used to attach the geometry, so
            // both must come from the same call.
            var pipelineState = normalsShaders.GetPipelineState(this.NormalSpace, this.NormalizeZeroOne, out bindingContext);

            // Attach pipeline state
            context.SetPipelineState(pipelineState);

            // The world matrix is set and the draw issued only when the geometry could be bound to
            // this pipeline's layout.
            if (context.TryAttachGeometry(geometry, bindingContext))
            {
                layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref worldMatrix);

                // Draw indexed geometry
                geometry.Draw(context);
            }
        }

        /// <summary>
        /// Draws each geometry with the matching transform, using one pipeline state for the whole
        /// batch.
        /// </summary>
        public void DrawArray(
            LayerRenderer.RenderLayerContext layerContext,
            Spread<Geometry> geometry,
            Spread<Matrix> transforms,
            bool flat)
        {
            // Count is the larger of the two spread sizes, so the shorter spread is indexed past
            // its length and relies on the spread's own index handling.
            var count = SpreadUtilities.SpreadMax(geometry, transforms);

            GeometryBindingContext bindingContext;


            var context = layerContext.GraphicsContext;

            // Flat selects a separate pipeline variant; both variants take the same normal space
            // and range flags.
            var pipelineState = flat
                ? normalsShaders.GetPipelineState_Flat(this.NormalSpace, this.NormalizeZeroOne, out bindingContext)
                : normalsShaders.GetPipelineState(this.NormalSpace, this.NormalizeZeroOne, out bindingContext);

            // Attach pipeline state
            context.SetPipelineState(pipelineState);

            // Geometries that cannot be bound are skipped and the loop moves on to the next index.
            for (int i = 0; i < count; i++)
            {
                if (context.TryAttachGeometry(geometry[i], bindingContext))
                {
                    layerContext.SetWorldMatrix(layerContext.GraphicsContext, ref transforms.GetSliceRef(i));

                    // Draw indexed geometry
                    geometry[i].Draw(context);
                }
            }
        }
    }
}
