/*
 * Provides render-layer nodes for Direct3D11. Each class takes its inputs through a SolidColor
 * method that stores them in fields and returns a RenderLayerItem command wrapping its private
 * Draw, so drawing happens later with whatever values the most recent call stored. The
 * texture-coordinate classes build a TexcoordShaders collection and two dynamic constant buffers
 * in their constructors. Their Draw picks a pipeline, binds a matrix buffer to the vertex stage
 * and a parameter buffer to the pixel stage, optionally pushes a render state, then writes both
 * buffers and draws for each geometry. SolidColorLayer hands drawing to a LayerRenderer.SolidColor
 * instance, and Dispose releases what each constructor created.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using Utilities = SeldaVik.Core.Utilities;
using LayerRenderer = SeldaVik.Graphics.Direct3D11.LayerRenderer;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Draws a spread of geometries, each with its own world matrix, texture-coordinate matrix,
    /// color and two-component clip value. The y flag chooses between two pipelines taken from the
    /// shader collection.
    /// </summary>
    [ServiceImporter]
    public class SloidColorClipLayerArray : IDisposable
    {
        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="GraphicsDevice"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="graphicsDevice"/> is null.</exception>
        public SloidColorClipLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Compile shaders and create pipeline state
            uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);


            // Both the X and Y slice pipelines are fetched once here and kept, so Draw only
            // switches between them and never rebuilds pipeline state.
            pipelinex = uvShaders.GetColorSliceX(out bindingContext);
            pipeliney = uvShaders.GetColorSliceY(out bindingContext);


            // The vertex-stage buffer is sized for one Matrix and the pixel-stage buffer for the
            // cb struct, matching what Draw writes into each per item.
            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            clupBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cb>();
        }

        /// <summary>
        /// Only copies the inputs into fields and returns a command; nothing is drawn here. Draw
        /// reads these fields when the layer runs, so a later call replaces what an earlier command
        /// will draw.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.solidcolorslice", "SolidColorSlice", "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            Spread<SharpDX.Color4> color,
            Spread<SharpDX.Vector2> clipValues,
            bool y)
        {

            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.clipValues = clipValues;
            this.y = y;
            this.color = color;

            return RenderLayerItem.Command("Solid Color Slice", Draw);
        }

        /// <summary>
        /// Binds the selected pipeline and both constant buffers once, then for each index writes
        /// that item's matrices and cb data and issues its draw. The item's data must be written
        /// before geometry[i].Draw, or the draw would use the previous item's values.
        /// </summary>
        void Draw(RenderLayerContext layerContext)
        {
            // Without geometry, transform and texture transform there is nothing to draw, so the
            // whole pass, including the state push, is skipped.
            if (geometry != null && transform != null && textureTransform != null)
            {
                // The loop runs over the count that SpreadMax returns for these four spreads.
                int count = SpreadUtilities.SpreadMax(geometry, transform, textureTransform, clipValues);

                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                graphicsContext.SetPipelineState(y ? pipeliney : pipelinex);

                // The two buffers share slot 0 but go to different stages (vertex and pixel), so
                // they don't replace each other.
                graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);

                graphicsContext.ResourceBindings.AttachConstantBuffer(clupBuffer, 0, ResourceBindingStageFlags.Pixel);


                // The push is conditional, and the pop below uses the same test, so pushes and
                // pops stay paired whenever renderState is set.
                if (renderState != null)
                {
                    graphicsContext.PushState(renderState);
                }

                // One cb value is reused across the loop; both fields are overwritten for every
                // item that is drawn.
                cb cbData = new cb();
                // Draw
                for (int i = 0; i < count; i++)
                {
                    // Items whose geometry can't be attached with the stored binding context are
                    // skipped entirely: no buffer writes and no draw.
                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        // Matrix is a struct, so this is a copy; transposing it leaves the
                        // spread's element unchanged before it is uploaded.
                        Matrix texCoordTransform = textureTransform[i];
                        texCoordTransform.Transpose();
                        graphicsContext.WriteConstantBuffer(texTransformBuffer, ref texCoordTransform);

                        Matrix worldTransform = transform[i];
                        layerContext.SetWorldMatrix(graphicsContext, ref worldTransform);

                        // Clip and color for this index go into one pixel-stage write. With clip
                        // (0.2, 0.8) and color (1, 0, 0, 1), the buffer receives the color
                        // followed by the clip pair.
                        cbData.clip = clipValues[i];
                        cbData.color = color[i];
                        graphicsContext.WriteConstantBuffer(clupBuffer, ref cbData);


                        geometry[i].Draw(graphicsContext);
                    }
                }

                if (renderState != null)
                {
                    graphicsContext.PopState();
                }
            }
        }
        /// <summary>
        /// Sequential layout keeps color (16 bytes) before clip (8 bytes), 24 bytes in all, so the
        /// bytes written match the order of the fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cb
        {
            public Color4 color;
            public Vector2 clip;
        }


        /// Dispose of all subordinate resources
        public void Dispose()
        {
            // Frees the two buffers this instance created and hands the shader collection back to
            // the same factory that created it.
            Utilities.SafeDispose(ref texTransformBuffer);
            Utilities.SafeDispose(ref clupBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
        }

        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        PipelineState
            pipelinex,
            pipeliney;

        TexcoordShaders uvShaders;

        DynamicConstantBuffer
            texTransformBuffer, clupBuffer;


        // Updated by user
        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transform;
        Spread<Matrix> textureTransform;
        Spread<SharpDX.Vector2> clipValues;
        bool y;
        Spread<SharpDX.Color4> color;
    }

    /// <summary>
    /// A single-geometry solid-color layer. It keeps its inputs and, when enabled, forwards them
    /// with an optionally premultiplied color to a LayerRenderer.SolidColor drawer, which owns the
    /// actual GPU work.
    /// </summary>
    [ServiceImporter]
    public class SolidColorLayer : IDisposable
    {
        // State

        LayerRenderer.SolidColor drawer;
        RenderState renderState;
        Geometry geometry;
        SharpDX.Matrix transform;
        SharpDX.Color4 color;

        bool enabled;
        bool premultiply;

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="GraphicsDevice"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="graphicsDevice"/> is null.</exception>
        public SolidColorLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            // The drawer is created once per layer instance and disposed with it.
            drawer = new LayerRenderer.SolidColor(graphicsDevice);

        }

        /// <summary>
        /// Stores the inputs for the deferred Draw. The color defaults to 1.0 through
        /// DefaultAttribute; premultiply defaults to false and enabled to true.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.solidcolor", "SolidColor", "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Geometry geometry,
            SharpDX.Matrix transform,
            [DefaultAttribute(1.0f)]
            SharpDX.Color4 color,
            bool premultiply = false,
            bool enabled = true)
        {

            this.renderState = renderState;
            this.geometry = geometry;
            this.color = color;
            this.transform = transform;
            this.premultiply = premultiply;
            this.enabled = enabled;

            return RenderLayerItem.Command("Solid Color", Draw);
        }

        /// <summary>
        /// Turns the stored inputs into one call on the drawer, working on a local color copy so
        /// the stored color is never changed by premultiplying.
        /// </summary>
        void Draw(RenderLayerContext layerContext)
        {
            // A disabled layer returns before any drawer call, so nothing is drawn.
            if (!enabled)
            {
                return;
            }

            // Premultiplying scales only red, green and blue by alpha. For example (1, 0.5, 0.2,
            // 0.5) becomes (0.5, 0.25, 0.1, 0.5), and alpha stays as given.
            SharpDX.Color4 drawColor = color;
            if (premultiply)
            {
                drawColor.Red *= drawColor.Alpha;
                drawColor.Green *= drawColor.Alpha;
                drawColor.Blue *= drawColor.Alpha;
            }
            // Render state, geometry and transform are passed unchanged; any null checks on them
            // are the drawer's business.
            drawer.Draw(layerContext, renderState, geometry, transform, drawColor);
        }


        public void Dispose()
        {
            // Drawer disposal is the only cleanup this class needs, since the drawer owns the
            // device resources.
            Utilities.SafeDispose(ref drawer);
        }
    }

    /// <summary>
    /// Draws a spread of geometries with texture-coordinate clipping along X or Y, in either object
    /// or screen space. Four pipelines cover the combinations of the y and screenSpace flags, and a
    /// per-item alpha is scaled by the layer's opacity.
    /// </summary>
    [ServiceImporter]
    public class TextureCoordsClipLayerArray : IDisposable
    {
        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="GraphicsDevice"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="graphicsDevice"/> is null.</exception>
        public TextureCoordsClipLayerArray(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Compile shaders and create pipeline state
            uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);


            // All four pipelines are built up front; Draw selects among them with the screenSpace
            // and y flags.
            pipelinex = uvShaders.GetUVSliceX(out bindingContext);
            pipeliney = uvShaders.GetUVSliceY(out bindingContext);

            pipelinescreenx = uvShaders.GetScreenSliceX(out bindingContext);
            pipelinescreeny = uvShaders.GetScreenSliceY(out bindingContext);


            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // The pixel buffer holds a Vector3: the two clip values followed by the effective
            // alpha.
            clupBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();
        }

        /// <summary>
        /// Stores the inputs for the deferred Draw; alpha defaults to 1.0 through DefaultAttribute.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.drawuvslice", "DrawUVSlice", "Direct3D11",
            SubCategory = "RenderLayers",
            Author = "daldetro",
            Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Spread<Geometry> geometry,
            Spread<Matrix> transform,
            Spread<Matrix> textureTransform,
            Spread<SharpDX.Vector2> clipValues,
            bool y,
            bool screenSpace,
            [DefaultAttribute(1.0f)] Spread<float> alpha )
        {

            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            this.clipValues = clipValues;
            this.y = y;
            this.screenSpace = screenSpace;
            this.alpha = alpha;

            return RenderLayerItem.Command("Draw UV Slice", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            // Only geometry, transform and textureTransform are tested here; if any is null, the
            // pass is skipped with no pipeline set and no state pushed.
            if (geometry != null && transform != null && textureTransform != null)
            {
                int count = SpreadUtilities.SpreadMax(geometry, transform, textureTransform, clipValues);

                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                // screenSpace chooses the screen or UV family and y chooses the axis. For example,
                // screenSpace true with y false selects pipelinescreenx.
                if(screenSpace)
                {
                    graphicsContext.SetPipelineState(y ? pipelinescreeny : pipelinescreenx);
                }
                else
                {
                    graphicsContext.SetPipelineState(y ? pipeliney : pipelinex);
                }

                graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);

                graphicsContext.ResourceBindings.AttachConstantBuffer(clupBuffer, 0, ResourceBindingStageFlags.Pixel);


                if (renderState != null)
                {
                    // Pushed only when present and popped after the loop under the same test, so
                    // the render state covers every item in the spread.
                    graphicsContext.PushState(renderState);
                }

                // Draw
                for (int i = 0; i < count; i++)
                {
                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        Matrix texCoordTransform = textureTransform[i];
                        texCoordTransform.Transpose();
                        graphicsContext.WriteConstantBuffer(texTransformBuffer, ref texCoordTransform);

                        Matrix worldTransform = transform[i];
                        layerContext.SetWorldMatrix(graphicsContext, ref worldTransform);

                        // Packs clip.X, clip.Y and alpha times layer opacity. With clip (0.1,
                        // 0.9), alpha 0.5 and opacity 0.5, the pixel buffer gets (0.1, 0.9, 0.25).
                        Vector3 clupdata = new Vector3(clipValues[i], alpha[i]* layerContext.Opacity);
                        graphicsContext.WriteConstantBuffer(clupBuffer, ref clupdata);


                        geometry[i].Draw(graphicsContext);
                    }
                }

                if (renderState != null)
                {
                    graphicsContext.PopState();
                }
            }
        }


        /// Dispose of all subordinate resources
        public void Dispose()
        {
            // The shader collection is released back to its factory and both constant buffers are
            // disposed.
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            Utilities.SafeDispose(ref texTransformBuffer);
            Utilities.SafeDispose(ref clupBuffer);
        }

        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        PipelineState
            pipelinex,
            pipeliney,
            pipelinescreenx,
            pipelinescreeny;

        TexcoordShaders uvShaders;

        DynamicConstantBuffer
            texTransformBuffer, clupBuffer;


        // Updated by user
        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transform, textureTransform;
        Spread<SharpDX.Vector2> clipValues;
        bool y, screenSpace;
        Spread<float> alpha;
    }
    /// <summary>
    /// Draws a spread of geometries clipped by separate ranges in texture X, texture Y, screen X
    /// and screen Y at once, with an alpha per item. screenSpace picks between an object pipeline
    /// and a screen pipeline.
    /// </summary>
    [ServiceImporter]
    public class FullClipDrawUV : IDisposable
    {

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="GraphicsDevice"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="graphicsDevice"/> is null.</exception>
        public FullClipDrawUV(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Compile shaders and create pipeline state
            uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);


            // Both pipelines are fetched once from the shared shader collection and kept for the
            // object's lifetime.
            pipelineObject = uvShaders.GetDrawUvFullClipObjectPipelineState(out bindingContext);
            pipelineScreen = uvShaders.GetDrawUvFullClipScreenObjectPipelineState(out bindingContext);


            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // The pixel buffer is sized for the cbData struct declared at the end of this class.
            clipBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

        }

        /// <summary>
        /// Stores the inputs for the deferred Draw. Each clip spread defaults to the pair (0, 1)
        /// and alpha defaults to 1.0 through DefaultAttribute.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.drawuvslicefull", "ClipUV", "Direct3D11",
                   SubCategory = "RenderLayers",
                   Author = "daldetro",
                   Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
                    RenderState renderState,

                    Spread<Geometry> geometry,
                    Spread<Matrix> transform,
                    Spread<Matrix> textureTransform,

                    bool screenSpace,

                    [DefaultAttribute(new float[] { 0.0f, 1.0f })]
                    Spread<Vector2> clipValuesX,
                    [DefaultAttribute(new float[] { 0.0f, 1.0f })]
                    Spread<Vector2> clipValuesY,

                    [DefaultAttribute(new float[] { 0.0f, 1.0f })]
                    Spread<Vector2> clipValuesScreenX,

                    [DefaultAttribute(new float[] { 0.0f, 1.0f })]
                    Spread<Vector2> clipValuesScreenY,

                    [DefaultAttribute(1.0f)]
                    Spread<float> alpha)
        {

            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;


            this.clipValuesX = clipValuesX;
            this.clipValuesY = clipValuesY;

            this.clipValuesScreenX = clipValuesScreenX;
            this.clipValuesScreenY = clipValuesScreenY;

            this.screenSpace = screenSpace;

            this.alpha = alpha;

            return RenderLayerItem.Command("Draw Clip UV", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            if (geometry != null && transform != null && textureTransform != null)
            {
                // All four clip spreads feed the count along with geometry and the two matrix
                // spreads; alpha does not.
                int count = SpreadUtilities.SpreadMax(geometry, transform, textureTransform, clipValuesX, clipValuesY, clipValuesScreenX, clipValuesScreenY);

                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                // One flag selects the pipeline for the whole spread; items can't mix object and
                // screen space within a single draw pass.
                graphicsContext.SetPipelineState(screenSpace ? pipelineScreen : pipelineObject);

                graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);

                graphicsContext.ResourceBindings.AttachConstantBuffer(clipBuffer, 0, ResourceBindingStageFlags.Pixel);


                if (renderState != null)
                {
                    graphicsContext.PushState(renderState);
                }

                // One struct is reused for every item; all five fields are reassigned before each
                // write.
                cbData cbData = new cbData();
                // Draw
                for (int i = 0; i < count; i++)
                {
                    if (graphicsContext.TryAttachGeometry(geometry[i], bindingContext))
                    {
                        Matrix texCoordTransform = textureTransform[i];
                        texCoordTransform.Transpose();
                        graphicsContext.WriteConstantBuffer(texTransformBuffer, ref texCoordTransform);

                        Matrix worldTransform = transform[i];
                        layerContext.SetWorldMatrix(graphicsContext, ref worldTransform);

                        // Effective alpha is the item's alpha times the layer opacity. For
                        // example, 0.8 at opacity 0.5 gives 0.4, and the four clip pairs are
                        // copied as they are.
                        cbData.alpha = alpha[i] * layerContext.Opacity;
                        cbData.clipScreenX = clipValuesScreenX[i];
                        cbData.clipScreenY = clipValuesScreenY[i];
                        cbData.clipX = clipValuesX[i];
                        cbData.clipY = clipValuesY[i];
                        graphicsContext.WriteConstantBuffer(clipBuffer, ref cbData);


                        geometry[i].Draw(graphicsContext);
                    }
                }

                if (renderState != null)
                {
                    graphicsContext.PopState();
                }
            }
        }

        /// Dispose of all subordinate resources
        public void Dispose()
        {
            // Releases the shader collection to its factory and disposes the two buffers this
            // instance created.
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            Utilities.SafeDispose(ref texTransformBuffer);
            Utilities.SafeDispose(ref clipBuffer);
        }

        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        PipelineState
            pipelineObject,
            pipelineScreen;

        TexcoordShaders uvShaders;

        DynamicConstantBuffer
            texTransformBuffer, clipBuffer;


        // Updated by user
        RenderState renderState;
        Spread<Geometry> geometry;
        Spread<Matrix> transform, textureTransform;

        bool screenSpace;

        Spread<Vector2> clipValuesY;
        Spread<Vector2> clipValuesX;
        Spread<Vector2> clipValuesScreenX;
        Spread<Vector2> clipValuesScreenY;
        Spread<float> alpha;
        /// <summary>
        /// Sequential layout places four Vector2 pairs (32 bytes) followed by alpha (4 bytes), 36
        /// bytes in all, in the order the fields are declared.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct cbData
        {
            public Vector2 clipX;
            public Vector2 clipY;
            public Vector2 clipScreenX;
            public Vector2 clipScreenY;
            public float alpha;
        }
    }
    /// <summary>
    /// Draws one geometry with a texture-coordinate transform and an opacity value. It uses the
    /// alpha pipeline, binds a tiled and transposed texture matrix to the vertex stage and a
    /// two-float buffer to the pixel stage.
    /// </summary>
    [ServiceImporter]
    public class TextureCoordsLayer : IDisposable
    {
        /// <summary>
        /// Construct a new instance.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="GraphicsDevice"/></param>
        /// <exception cref="System.ArgumentNullException"><paramref name="graphicsDevice"/> is null.</exception>
        public TextureCoordsLayer(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Compile shaders and create pipeline state
            uvShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TexcoordShaders>(SchaderCollectionStorage.Default);


            // Both pipelines are requested from the collection, but Draw binds only pipelineAlpha.
            pipeline = uvShaders.GetDrawUvPipelineState(out bindingContext);
            pipelineAlpha = uvShaders.GetDrawUvAlphaPipelineState(out bindingContext);


            texTransformBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Matrix>();
            // The pixel buffer is one Vector2, matching the opacity field written to it in Draw.
            psBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();
        }

        /// <summary>
        /// Stores the inputs for the deferred Draw; opacity defaults to 1.0.
        /// </summary>
        [Metadata("flt.library.graphics.direct3d11.layers.drawuv", "DrawUV", "Direct3D11",
                    SubCategory = "RenderLayers",
                    Author = "daldetro",
                    Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(
            RenderState renderState,
            Geometry geometry,
            SharpDX.Matrix transform,
            SharpDX.Matrix textureTransform,
            float opacity = 1.0f)
        {

            this.renderState = renderState;
            this.geometry = geometry;
            this.transform = transform;
            this.textureTransform = textureTransform;
            // Only the Y component receives the opacity. X is never assigned in this class and
            // keeps the field's zero default, so opacity 0.7 uploads as (0, 0.7).
            this.opacity.Y = opacity;

            return RenderLayerItem.Command("Draw Uv", Draw);
        }

        /// <summary>
        /// Unlike the spread layers, this binds the pipeline and buffers only after the geometry
        /// attaches, and all of its work sits inside that branch.
        /// </summary>
        void Draw(RenderLayerContext layerContext)
        {
            if (geometry != null)
            {

                Direct3D11GraphicsContext graphicsContext = layerContext.GraphicsContext;

                // The render state is pushed only after a successful attach and popped in the same
                // branch, so a failed attach leaves the state stack untouched.
                if (graphicsContext.TryAttachGeometry(geometry, bindingContext))
                {
                    if (renderState != null)
                    {
                        graphicsContext.PushState(renderState);
                    }

                    graphicsContext.SetPipelineState(pipelineAlpha);

                    graphicsContext.ResourceBindings.AttachConstantBuffer(texTransformBuffer, 0, ResourceBindingStageFlags.Vertex);

                    graphicsContext.ResourceBindings.AttachConstantBuffer(psBuffer, 0, ResourceBindingStageFlags.Pixel);

                    Matrix texCoordTransform = textureTransform;
                    // Tiling is applied to a local copy of the stored matrix before the transpose,
                    // so the stored textureTransform stays unchanged between draws.
                    TextureTiling.ApplyToMatrix(ref texCoordTransform);
                    texCoordTransform.Transpose();
                    graphicsContext.WriteConstantBuffer(texTransformBuffer, ref texCoordTransform);
                    // The whole opacity vector is written, including its always-zero X component.
                    graphicsContext.WriteConstantBuffer(psBuffer, ref opacity);

                    // The stored transform field is passed by reference directly, while the spread
                    // layers pass a local copy.
                    layerContext.SetWorldMatrix(graphicsContext, ref transform);

                    geometry.Draw(graphicsContext);

                    if (renderState != null)
                    {
                        graphicsContext.PopState();
                    }
                }
            }
        }

        /// Dispose of all subordinate resources
        public void Dispose()
        {
            // Gives back the shader collection and disposes both constant buffers.
            graphicsDevice.ShaderCollectionFactory.Release(uvShaders);
            Utilities.SafeDispose(ref texTransformBuffer);
            Utilities.SafeDispose(ref psBuffer);
        }

        Direct3D11GraphicsDevice graphicsDevice;

        GeometryBindingContext bindingContext;

        PipelineState
            pipeline,
            pipelineAlpha;

        TexcoordShaders uvShaders;

        DynamicConstantBuffer
            texTransformBuffer, psBuffer;


        // Updated by user
        RenderState renderState;
        Geometry geometry;
        Matrix transform, textureTransform;
        /// <summary>
        /// Only Y is set, from the opacity argument; X keeps its default zero.
        /// </summary>
        SharpDX.Vector2 opacity;
    }
}
