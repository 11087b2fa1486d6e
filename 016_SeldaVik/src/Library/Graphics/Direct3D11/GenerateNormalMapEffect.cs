/*
 * Builds a normal map from a 2D input in one GPU pass. Prepare sizes the output to the input,
 * binds the input at slot 0, chooses a single-channel or per-channel pipeline state, and fills a
 * Vector3 with the texel size and a strength scale. Apply sets that state, uploads the vector, and
 * runs the effect holder with the binding table attached. Apply uses what Prepare stored, so
 * Prepare must come first, and the result is read through ReadView.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    /// <summary>
    /// Provides normal map generation effect.
    /// </summary>
    public class GenerateNormalMapEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private GenerateNormalMapShaders shaders;

        private DynamicConstantBuffer constantBuffer;


        private SinglePassEffectHolder effectHolder;
        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Null until Prepare has chosen one.
        /// </summary>
        private PipelineState pipelineState;


        /// <summary>
        /// X and Y hold the reciprocal width and height, and Z holds the scale.
        /// </summary>
        Vector3 cbufferData = new Vector3();


        #endregion Private Fields

        #region Public Constructors


        public Texture2dReadView ReadView
        {
            get { return effectHolder.ReadView; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="GenerateNormalMapEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public GenerateNormalMapEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;



            // Sized for a Vector3, matching cbufferData.
            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                    () => new GenerateNormalMapShaders(this.graphicsDevice));

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // The sampler and the constant buffer are static, so only the input view in slot 0
            // changes between Prepare calls.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }



        #endregion Public Constructors



        #region Public Methods

        public void Prepare(Texture2dReadView input, ColorChannel colorChannel, float scale)
        {
            effectHolder.SetProperties(input.Size, null);

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            // For a single-channel input the colorChannel argument is ignored; otherwise it picks
            // which channel is used through the pipeline state.
            if (input.Format.IsSingleChannel())
            {
                pipelineState = shaders.GetPipelineStateSingleChannel();
            }
            else
            {
                pipelineState = shaders.GetPipelineStateMultiChannel(colorChannel);
            }

            // For a 512x256 input, X is 1/512 (about 0.00195) and Y is 1/256 (about 0.0039). The
            // int dimension is divided by a float, so the result is never truncated to zero.
            cbufferData.X = 1f / input.Size.Width;
            cbufferData.Y = 1f / input.Size.Height;
            // The scale goes straight into the buffer as given, with no clamp.
            cbufferData.Z = scale;
        }



        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.SetPipelineState(pipelineState);

            // Uploaded on every Apply, so a new scale takes effect only after Prepare and then
            // Apply.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref cbufferData);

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
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
