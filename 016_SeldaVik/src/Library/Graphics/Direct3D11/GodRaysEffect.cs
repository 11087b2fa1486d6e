/*
 * Renders a god-rays effect from a 2D input and a light position in one GPU pass. Prepare replaces
 * the whole constant block with the light position and four tuning values, stores the sample
 * count, sizes the output to the input, and binds the input at slot 0. Apply gets the pipeline
 * state for that sample count, uploads the block, and runs the effect holder with the binding
 * table attached. Prepare must come first, and the result is read through ReadView.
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
    /// Provides God rays effect.
    /// </summary>
    public class GodRaysEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private GodRaysShaders shaders;


        private DynamicConstantBuffer constantBuffer;


        private SinglePassEffectHolder effectHolder;
        private ResourceBindingTable resourceTable;
        

        /// <summary>
        /// Replaced as a whole by Prepare and uploaded whole by Apply.
        /// </summary>
        private cbData data = new cbData();
        /// <summary>
        /// Only affects which pipeline state Apply picks, never the constant data.
        /// </summary>
        private GodRaysShaders.SampleCount sampleCount;

        public Texture2dReadView ReadView
        {
            get { return effectHolder.ReadView; }
        }


        /// <summary>
        /// The constant buffer is created from this struct's type, so its field order is the layout
        /// the shader reads: a Vector2 followed by five floats.
        /// </summary>
        private struct cbData
        {
            public Vector2 lightPos;
            public float illuminationDecay;
            public float Density;
            public float Weight;
            public float Decay;
            public float Exposure;

        }
        

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GodRaysEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public GodRaysEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;



            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbData>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                    () => new GodRaysShaders(this.graphicsDevice));

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // The linear-clamp sampler and the constant buffer are fixed at construction; only
            // slot 0 changes per Prepare.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }
        #endregion Public Constructors


        #region Public Methods

        /// <summary>
        /// Every value except the input and the light position has a default: 32 samples and 1 for
        /// each float. A call that omits them resets those fields to their defaults rather than
        /// keeping earlier values.
        /// </summary>
        public void Prepare(Texture2dReadView input, Vector2 lightPosition,
            GodRaysShaders.SampleCount sampleCount = GodRaysShaders.SampleCount.ThirtyTwo,
            float illuminationDecay = 1f,
            float density = 1f,
            float weight = 1f,
            float decay = 1f,
            float exposure = 1f)
        {
            data = new cbData
            {
                Decay = decay,
                Density = density,
                Exposure = exposure,
                illuminationDecay = illuminationDecay,
                lightPos = lightPosition,
                Weight = weight
            };

            this.sampleCount = sampleCount;

            // The output is sized to the input.
            effectHolder.SetProperties(input.Size, null);

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);
        }



        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            // Resolved on every Apply, so a changed sample count takes effect on the next call
            // after Prepare.
            var ps = shaders.GetPipelineState(sampleCount);

            graphicsContext.SetPipelineState(ps);

            graphicsContext.SetPipelineState(ps);

            // The whole block is uploaded, including illuminationDecay, which Prepare sets like
            // the other values.
            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }



        #endregion Public Methods
        public void Dispose()
        {
            // The shader collection is handed back to the factory it came from, and the GPU
            // objects this class created are disposed.
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();
        }
    }
}
