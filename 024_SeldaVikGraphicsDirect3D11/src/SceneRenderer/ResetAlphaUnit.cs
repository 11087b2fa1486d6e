/*
 * Writes the input image to an 8-bit RGBA output while resetting alpha in a single full-screen
 * draw. Mode picks one of two shader variants, one driven by a depth reference and one by a
 * stencil reference. The chosen reference value is uploaded as the only constant-buffer value.
 */
using SeldaVik.Core.Graphics;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;

namespace SeldaVik.Graphics.Direct3D11.SceneRenderer
{
    public class ResetAlphaUnit : IScenePostProcessorUnit, IDisposable {
        public enum Mode
        {
            /// <summary>
            /// Depth selects the depth pipeline with DepthReference; any other value falls to the
            /// stencil branch with StencilReference.
            /// </summary>
            Depth,
            Stencil
        }
        public class Properties
        {
            public Mode Mode;
            public float DepthReference;
            public uint StencilReference;
        }

        Direct3D11GraphicsDevice graphicsDevice;
        DynamicConstantBuffer constantBuffer;
        ResetAlphaShaders shaders;

        ScenePostProcessorUnitDescriptor descriptor;

        public ScenePostProcessorUnitDescriptor Descriptor
        {
            get { return descriptor; }
        }

        public Properties EffectProperties { get; private set; }

        public string Name
        {
            get { return "Tonemap"; }
        }

        public ResetAlphaUnit(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;
            

            // The buffer is sized for one float; the stencil branch writes a uint into the same
            // four bytes.
            this.constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ResetAlphaShaders>(() =>
                new ResetAlphaShaders(this.graphicsDevice));

            this.descriptor = new ScenePostProcessorUnitDescriptor();
            this.descriptor.Kind = ScenePostProcessorKind.ResetAlpha;
            // The output is always 8-bit normalized RGBA, whatever the input format.
            this.descriptor.CustomOutputFormat = Format.R8G8B8A8_UNorm;
            this.EffectProperties = new Properties();
        }

        public void Apply(IScenePostProcessorContext processorContext, Texture2dReadView input, FrameBufferView outputFrameBuffer)
        {
            var context = graphicsDevice.GraphicsContext;

            context.AttachNullLayout(SharpDX.Direct3D.PrimitiveTopology.TriangleList);

            // The input and constant buffer are bound before the frame buffer is pushed and stay
            // bound for the single draw.
            context.ResourceBindings.AttachTextureReadView(input, 0, ResourceBindingStageFlags.Pixel);
            context.ResourceBindings.AttachConstantBuffer(constantBuffer, 0, ResourceBindingStageFlags.Pixel);


            context.PushFrameBuffer(outputFrameBuffer);
            

            if (EffectProperties.Mode == Mode.Depth)
            {
                context.SetPipelineState(shaders.GetPipelineState_Depth());
                // The pipeline is set before the reference is written; both happen before
                // DrawPoints, so the draw sees this frame's value.
                context.WriteConstantBuffer(constantBuffer, EffectProperties.DepthReference);
            }
            else
            {
                context.SetPipelineState(shaders.GetPipelineState_Stencil());
                context.WriteConstantBuffer(constantBuffer, EffectProperties.StencilReference);
            }

            // Three vertices form one full-screen triangle over the output.
            context.DrawPoints(3, 0);

            context.PopFrameBuffer();

            // Only slot 0 was bound as a texture, so only it is released.
            context.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Pixel);
        }

        public void Dispose()
        {
            constantBuffer.Dispose();
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
