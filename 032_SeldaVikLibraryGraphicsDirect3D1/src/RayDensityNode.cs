/*
 * Renders a 3D texture as a density volume by drawing one quad with a density-volume shader.
 * SolidColor stores the render state, texture view, a transposed transform and the color, scale
 * and gamma constants. Draw then adds the volume size, binds constants, a sampler and the texture
 * at pixel slot 0, and draws the quad. Afterwards it pops any pushed state and detaches the
 * texture. The constructor creates the buffer, shader collection and quad, which Dispose releases.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class RayDensityNode : IDisposable
    {

        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer materialBuffer;
        DensityVolumeShaders shaders;
        RenderState renderState;
        Geometry quad;

        /// <summary>
        /// Handle returned by CreateQuad; Dispose releases the quad through this, not through the
        /// Geometry field.
        /// </summary>
        IDisposable disposeQuad;

        /// <summary>
        /// Persists between calls: SolidColor fills the colors, scale and gamma, and each Draw
        /// overwrites VolumeSize before uploading.
        /// </summary>
        cbData data;

        Texture3dReadView readView;
        Matrix transform;


        public RayDensityNode(Direct3D11GraphicsDevice graphicsDevice)
        {

            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            materialBuffer = this.graphicsDevice.ResourceFactory
                .CreateDynamicConstantBuffer<cbData>();

            shaders = this.graphicsDevice.ShaderCollectionFactory
                .CreateShaderCollection<DensityVolumeShaders>(
                SchaderCollectionStorage.PreferShared);

            quad = this.graphicsDevice.GeometryFactory.
                CreateQuad(new Core.Graphics.Geometry.Quad(2), false, out disposeQuad);
        }

        /// <summary>
        /// The transform is transposed once here, not per draw, and Draw passes the stored
        /// transposed matrix to SetWorldMatrix.
        /// </summary>
        [MetadataAttribute("flt.library.graphics.direct3d11.forward.raydensity","RayCastDensity","Direct3D11",
            SubCategory = "RenderLayers", Author = "daldetro",Help = "")]
        [OperatorAttribute(false)]
        public RenderLayerItem SolidColor(RenderState renderState,
                    Texture3dReadView readView,
                    Matrix transform,
            Color4 color1,
            [DefaultAttribute(1f)]
            Color4 color2,
            float densityScale = 1, float gamma = 1)
        {
            this.renderState = renderState;
            this.readView = readView;         
            this.transform = Matrix.Transpose(transform);

            data.Color1 = color1;
            data.Color2 = color2;
            data.ColorScale = densityScale;
            data.Gamma = gamma;
            
            return RenderLayerItem.Command("Raycast Density", Draw);
        }

        void Draw(RenderLayerContext layerContext)
        {
            // The early return comes before PushState, so a missing view never leaves a pushed
            // state without its matching pop.
            if (readView == null)
            {
                return;
            }

            var context = layerContext.GraphicsContext;
            if (renderState != null)
            {
                context.PushState(renderState);
            }

            // Read from the view on every draw, so the shader always sees the current texture's
            // dimensions.
            data.VolumeSize = new Vector3(
                readView.Size.X, 
                readView.Size.Y, 
                readView.Size.Z);

            // The constants are uploaded before the buffer is bound, so the bound buffer already
            // holds this frame's values.
            context.WriteConstantBuffer(materialBuffer, ref data);
            context.ResourceBindings.AttachConstantBuffer(materialBuffer, 0,
                ResourceBindingStageFlags.Pixel);

            context.ResourceBindings.AttachSampler(
                graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp),
                0, ResourceBindingStageFlags.Pixel);

            context.ResourceBindings.AttachTextureReadView(readView, 0, 
                ResourceBindingStageFlags.Pixel);

            context.TryAttachGeometry(quad, shaders.Context);
            context.SetPipelineState(shaders.GetPipeline());
            layerContext.SetWorldMatrix(context, ref transform);

            quad.Draw(context);

            if (renderState != null)
            {
                context.PopState();
            }

            // Clears pixel resource slot 0 after the draw, so the 3D texture does not stay bound
            // for the layers that follow.
            context.ResourceBindings.DetachResourceReadView(0,
                ResourceBindingStageFlags.Pixel);
        }
        


        /// <summary>
        /// The shader collection was requested as shared, so it is released through the factory;
        /// the buffer and quad handle are disposed.
        /// </summary>
        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            Core.Utilities.SafeDispose(ref materialBuffer);
            Core.Utilities.SafeDispose(ref disposeQuad);
        }

        /// <summary>
        /// VolumeSize and ColorScale together fill 16 bytes, and each Color4 fills 16 bytes on its
        /// own; Gamma starts the last register.
        /// </summary>
        struct cbData
        { 
            public Vector3 VolumeSize;
            public float ColorScale;
            public Color4 Color1;
            public Color4 Color2;
            public float Gamma;

        }
    }
}
