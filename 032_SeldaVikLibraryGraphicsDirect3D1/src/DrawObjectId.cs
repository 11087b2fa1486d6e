/*
 * Draws each geometry in a spread with its own world matrix and writes a per-item integer ID into
 * a vertex-stage constant buffer before each draw, so the shaders can output an object ID per
 * item. ColorID only stores its inputs and returns a render command bound to Draw, and Draw reads
 * those stored fields when the command runs. The constructor loads the shader collection and two
 * pipelines. Dispose returns the collection to the factory and frees the ID buffer.
 */
using System;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;

using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class DrawObjectId : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        GeometryBindingContext bindingContext;

        ObjectIDShaders shaders;
        PipelineState pipeline;
        PipelineState pipelineAttribute;

        DynamicConstantBuffer idBuffer;

        RenderState renderState;

        Spread<Geometry> geometry;
        Spread<Matrix> transform;

        int startIndex;

        public DrawObjectId(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ObjectIDShaders>(SchaderCollectionStorage.PreferIsolated);
            // The two pipelines differ in whether the geometry supplies an OBJECTID vertex
            // attribute; Draw picks between them for each item.
            this.pipeline = this.shaders.Single(out this.bindingContext);
            this.pipelineAttribute = this.shaders.AttributeObject(out this.bindingContext);

            // Holds a single int, which is rewritten before each item's draw call.
            this.idBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<int>();

        }

        [Metadata("flt.library.graphics.direct3d11.layers.drawobjectid", "DrawObjectId", "Direct3D11", SubCategory = "RenderLayers", Author = "jdoe", Help = "")]
        [Operator(false)]
        public RenderLayerItem ColorID(RenderState renderState, Spread<Geometry> geometry, Spread<Matrix> transform, Spread<Color> color, int startIndex)
        {
            this.renderState = renderState;

            this.geometry = geometry;

            this.transform = transform;
            this.startIndex = startIndex;
            
            return RenderLayerItem.Command("Draw Object Id", this.Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            if (this.geometry != null && this.transform != null)
            {
                // The loop runs up to the larger count of the geometry and transform spreads.
                var maxCount = SpreadUtilities.SpreadMax(geometry, this.transform);

                var context = layerContext.GraphicsContext;

                context.ResourceBindings.AttachConstantBuffer(this.idBuffer, 0, ResourceBindingStageFlags.Vertex);

                // The optional render state is pushed once around the whole loop and popped after
                // it, so the push and the pop must stay paired.
                if (this.renderState != null)
                    context.PushState(this.renderState);

                
                for (int i = 0; i < maxCount; i++) 
                {
                    if (context.TryAttachGeometry(geometry[i], bindingContext))
                    {

                        if (this.geometry[i].HasAttribute("OBJECTID"))
                            context.SetPipelineState(this.pipelineAttribute);
                        else
                            context.SetPipelineState(this.pipeline);
                        
                        var transformMatrix = this.transform[i];
                        layerContext.SetWorldMatrix(context, ref transformMatrix);

                        // The ID is the item's index offset by startIndex: startIndex 100 and i 3
                        // give 103. This lets separate layers be given non-overlapping ID ranges.
                        int tempId = i + this.startIndex;
                        context.WriteConstantBuffer(this.idBuffer, ref tempId);

                        this.geometry[i].Draw(context);
                    }
                }



                if (renderState != null)
                    context.PopState();
            }

        }
        public void Dispose()
        {
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

            this.idBuffer.Dispose();
        }
    }
}
