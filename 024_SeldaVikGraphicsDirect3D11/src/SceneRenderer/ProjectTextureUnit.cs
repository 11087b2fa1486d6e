/*
 * Projects a texture onto the scene as a post-process step. Apply first copies the input image to
 * the output with a blit. It then draws the projected texture on top, using the scene depth and,
 * optionally, the scene normals. The projection matrix, border colour and attenuation values from
 * EffectProperties are packed into a constant buffer each call. An optional RenderState is pushed
 * for the second draw only.
 */
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class ProjectTextureUnit : IScenePostProcessorUnit, IDisposable {
        /// <summary>
        /// The caller fills these before Apply. InputTexture is the image being projected,
        /// BorderClamp selects the pipeline variant, and a null RenderState leaves the current
        /// state in place.
        /// </summary>
        public class Properties
        {
            public bool BorderClamp;
            public Color4 BorderColor;
            public Texture2dReadView InputTexture;
            public RenderState RenderState;
            public float MaximumZ;
            public Vector3 CameraDirection;
            public float NormalAttenuationFactor;
            public bool UseNormalTexture;
            public Matrix ProjectionMatrix;
        }

        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        ProjectTextureShaders shaders;
        BlitShaders blitShaders;

        ScenePostProcessorUnitDescriptor descriptor;

        cbuffer cbdata;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Project Texture"; }
        }

        public ProjectTextureUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;


            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ProjectTextureShaders>(() =>
                new ProjectTextureShaders(this.graphicsDevice));

            this.blitShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BlitShaders>(() =>
               new BlitShaders(this.graphicsDevice));

            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.EffectProperties = new Properties();

            this.descriptor.Kind = ScenePostProcessorKind.DepthOfField;
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            // This unit uses the device's own context, not processorContext.GraphicsContext.
            var context = graphicsDevice.GraphicsContext;

            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            context.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);

            context.PushFrameBuffer(outputFrameBuffer);
            // The first full-screen draw copies input into the output, so the projected image
            // below is drawn over the unchanged scene.
            context.SetPipelineState(blitShaders.BlitTexture());

            context.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            context.DrawPoints(3, 0);

            context.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp), 0, ResourceBindingStageFlags.Pixel);

            // Slot 0 held the input for the blit and is now rebound to the depth texture, so the
            // input is not read by the projection draw.
            context.ResourceBindings.AttachTextureReadView(processorContext.DepthTexture, 0, ResourceBindingStageFlags.Pixel);

            context.ResourceBindings.AttachTextureReadView(EffectProperties.InputTexture, 1, ResourceBindingStageFlags.Pixel);

            // SharpDX matrices are row-major while HLSL constant buffers default to column-major,
            // so the matrix is transposed before upload.
            cbdata.projection = Matrix.Transpose(this.EffectProperties.ProjectionMatrix);
            cbdata.borderColor = EffectProperties.BorderColor;
            cbdata.maximumZ = EffectProperties.MaximumZ;
            cbdata.CameraDirection = EffectProperties.CameraDirection;
            cbdata.NormalAttenuationFactor = EffectProperties.NormalAttenuationFactor;

            context.WriteConstantBuffer(constantBuffer, ref cbdata);

            // The normal-based variant needs both the flag and a normal texture from the context;
            // if either is missing, the plain variant is used and slot 2 stays unbound.
            if (EffectProperties.UseNormalTexture && processorContext.NormalTexture != null)
            {

                context.ResourceBindings.AttachTextureReadView(processorContext.NormalTexture, 2, ResourceBindingStageFlags.Pixel);
                context.SetPipelineState(shaders.GetPipelineState_Ndl(EffectProperties.BorderClamp));
            }
            else
            {
                context.SetPipelineState(shaders.GetPipelineState(EffectProperties.BorderClamp));
            }
               

            // The state is pushed only around the projection draw and popped after the frame
            // buffer is popped.
            if (EffectProperties.RenderState != null)
            {
                context.PushState(EffectProperties.RenderState);
            }

            context.DrawPoints(3, 0);

            context.PopFrameBuffer();

            if (EffectProperties.RenderState != null)
            {
                context.PopState();
            }

            // Clears slots 0 to 2 whether or not a normal texture was bound.
            context.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            graphicsDevice.ShaderCollectionFactory.Release(blitShaders);
        }

        //
        // Structures
        //

        struct cbuffer
        {
            /// <summary>
            /// The field order must match the shader's constant buffer: maximumZ follows the
            /// 12-byte CameraDirection so both fill one 16-byte register.
            /// </summary>
            public Matrix projection;
            public Color4 borderColor;
            public Vector3 CameraDirection;
            public float maximumZ;
            public float NormalAttenuationFactor;

        }
    }
}
