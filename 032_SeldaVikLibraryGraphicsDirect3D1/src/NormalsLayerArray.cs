/*
 * Draws the normals of a spread of geometries, with optional flat normals, by handing the work to
 * a NormalsDrawer built in the constructor from a normals shader collection. SolidColor stores the
 * inputs and sets normal space and the zero-to-one flag directly on the drawer. It returns a
 * command whose Draw runs later with those stored values.
 */
namespace SeldaVik.Library.Graphics.Direct3D11
{
    using System;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;

    using SeldaVik.Core.Graphics;
    using SeldaVik.Core.Graphics.Lights;
    using SeldaVik.Core.Collections;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Runtime.Attributes;
    using SeldaVik.Graphics.Direct3D11;
    using SeldaVik.Graphics.Direct3D11.SceneRenderer;
    using SeldaVik.Graphics.Direct3D11.LayerRenderer;

    [ServiceImporter]
    public class NormalsLayerArray : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        NormalsShaders normalsShaders;

        /// <summary>
        /// The drawer keeps NormalSpace and NormalizeZeroOne between calls, so each SolidColor call
        /// overwrites what the previous one set.
        /// </summary>
        NormalsDrawer normalsDrawer;

        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        bool flatNormals;
        bool enabled;

        public NormalsLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            this.normalsShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<NormalsShaders>(SchaderCollectionStorage.Default);

            this.normalsDrawer = new NormalsDrawer(this.graphicsDevice, this.normalsShaders);
        }

        #region OperatorNode Node
        [MetadataAttribute
        (
            "flt.library.graphics.direct3d11.layers.drawnormals",
            "DrawNormals",
            "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = ""
        )]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor
        (
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            NormalSpace normalSpace,
            [DefaultAttribute(true)] bool normalizeZeroOne,
            bool flatNormals = false,
            bool enabled = true
        )
        {
            this.renderState = renderState;

            this.geometry = geometry;
            this.transform = transform;

            this.normalsDrawer.NormalSpace = normalSpace;
            this.normalsDrawer.NormalizeZeroOne = normalizeZeroOne;

            this.flatNormals = flatNormals;
            this.enabled = enabled;

            return RenderLayerItem.Command("Draw Normals", Draw);
        }
        #endregion

        private void Draw(RenderLayerContext layerContext)
        {
            // When disabled, Draw returns before touching the context, so no render state is
            // pushed or popped.
            if (!enabled) return;

            Direct3D11GraphicsContext ctx = layerContext.GraphicsContext;

            // The optional render state wraps the whole array draw: it is pushed once before and
            // popped once after.
            if (renderState != null)
            {
                ctx.PushState(renderState);
            }

            // The geometry and transform spreads are passed as they are, and DrawArray pairs them
            // per slice.
            normalsDrawer.DrawArray(layerContext, this.geometry, this.transform, flatNormals);

            if (renderState != null)
            {
                ctx.PopState();
            }
        }

        /// <summary>
        /// Releases the shader collection shared with the drawer.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(normalsShaders);
        }
    }
}
