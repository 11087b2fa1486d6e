/*
 * Recolors a 2D input by looking its values up in a 1D gradient texture in one GPU pass, with a
 * scale and bias carried in a small constant buffer. Prepare stores the scale and bias, binds the
 * input and the gradient, picks a sampler, and picks one of four pipeline states from the channel
 * counts of the two textures. Apply uses what Prepare stored, so Prepare has to run first. Apply
 * sets that state, uploads the constant data, and runs the effect holder with the binding table
 * attached. The result is read through ReadView.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides Gradient effect.
    /// </summary>
    public class ApplyGradientEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private Gradient1dShaders shaders;

        private DynamicConstantBuffer constantBuffer;


        private SinglePassEffectHolder effectHolder;
        private ResourceBindingTable resourceTable;


        /// <summary>
        /// X carries the scale and Y the bias; Apply uploads this whole vector each time it runs.
        /// </summary>
        private Vector2 data = new Vector2();
        /// <summary>
        /// Stays null until Prepare has run.
        /// </summary>
        private PipelineState pipelineState;

        private Texture1dReadView inputGradient;
        private SamplerState samplerState;


        #endregion Private Fields

        #region Public Constructors



        public Texture2dReadView ReadView
        {
            get { return effectHolder.ReadView; }
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyGradientEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public ApplyGradientEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;



            // The buffer is sized for a Vector2 to match the data field, and it is bound
            // statically below, so later calls only change what it holds.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector2>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                    () => new Gradient1dShaders(this.graphicsDevice));

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // Layout: two pixel-stage shader resource slots starting at 0 (input, then gradient),
            // one sampler at slot 0, and the constant buffer at slot 0. Prepare fills these slots
            // by index.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
                .AddSamplerEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }



        #endregion Public Constructors



        #region Public Methods

        public void Prepare(
            Texture2dReadView input, 
            Texture1dReadView gradient, 
            SamplerState gradientSampler, 
            float scale, 
            float bias)
        {
            data.X = scale;
            data.Y = bias;
            inputGradient = gradient;
            samplerState = gradientSampler;

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
            resourceTable.SetShaderResource(0, 1, gradient.View.NativePointer);

            // When no sampler is given, the gradient is read through the shared linear-clamp
            // preset.
            if (samplerState == null)
            {
                samplerState = graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp);
            }

            resourceTable.SetSampler(0, 0, samplerState.NativePointer);

            // Single-channel input with a single-channel gradient gives SingleChannel;
            // single-channel input with a multi-channel gradient gives SingleChannel_ToColor;
            // multi-channel input with a single-channel gradient gives Luminance; anything else
            // gives PerChannel.
            if (input.Format.IsSingleChannel())
            {
                if (gradient.Format.IsSingleChannel())
                {
                    pipelineState = shaders.GetPipelineState_SingleChannel();
                }
                else
                {
                    pipelineState = shaders.GetPipelineState_SingleChannel_ToColor();
                }
            }
            else if (gradient.Format.IsSingleChannel())
            {
                pipelineState = shaders.GetPipelineState_Luminance();
            }
            else
            {
                pipelineState = shaders.GetPipelineState_PerChannel();
            }

            // The output has the same size as the input.
            effectHolder.SetProperties(input.Size, null);
        }



        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(pipelineState);

            // Uploaded on each Apply, so a new scale or bias takes effect only after Prepare and
            // then Apply.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }




        #endregion Public Methods

        public void Dispose()
        {
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();
            // The shader collection came from the factory, so it is handed back to the factory.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
