/*
 * Runs an FXAA antialiasing pass over a 2D input in one GPU pass. Prepare computes the texel size
 * and the alpha flag into Settings, sizes the output to the input, binds the input at slot 0, and
 * stores the quality. Apply turns that quality into a pipeline state, uploads Settings, and runs
 * the effect holder with the binding table attached. Prepare has to come before Apply, and the
 * result is read through ReadView.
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
    /// Provides Fxaa effect.
    /// </summary>
    public class FxaaEffect: IDisposable
    {
        #region Private Fields

        private Direct3D11GraphicsDevice graphicsDevice;
        private FxaaShaders shaders;


        private DynamicConstantBuffer constantBuffer;


        private SinglePassEffectHolder effectHolder;
        private ResourceBindingTable resourceTable;
        
        
        /// <summary>
        /// Chosen in Prepare and turned into a pipeline state in Apply.
        /// </summary>
        private FxaaShaders.FxaaQuality quality;

        /// <summary>
        /// Filled in by Prepare and uploaded whole by Apply.
        /// </summary>
        private Settings settings = new Settings();

        #endregion Private Fields

        #region Public Constructors


        public Texture2dReadView ReadView
        {
            get { return effectHolder.ReadView; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="FxaaEffect"/> class.
        /// </summary>
        /// <param name="graphicsDevice">The <see cref="Direct3D11GraphicsDevice"/> instance.</param>
        /// <exception cref="System.ArgumentNullException">graphicsDevice</exception>
        public FxaaEffect(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException("graphicsDevice");
            }
            this.graphicsDevice = graphicsDevice;



            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Settings>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(
                    () => new FxaaShaders(this.graphicsDevice));

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);

            // The linear-clamp sampler and the constant buffer are fixed here, so Prepare only has
            // to swap the input view in slot 0.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }



        #endregion Public Constructors



        #region Public Methods

        public void Prepare(Texture2dReadView input, FxaaShaders.FxaaQuality Quality, bool PreserveAlpha)
        {
            // Reciprocal of the input size. For 1920x1080 this is about (0.000521, 0.000926). A
            // zero dimension gives infinity, because float division does not throw.
            settings.invSize = new Vector2(
                1f / (float)input.Size.Width,
                1f / (float)input.Size.Height);

            // Stored as an int, 1 or 0, in place of a bool inside the constant data.
            settings.PreserveAlpha = PreserveAlpha ? 1 : 0;

            effectHolder.SetProperties(input.Size, null);

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            // The pipeline state is looked up only when Apply runs.
            quality = Quality;
        }



        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
            var ps = shaders.GetPipelineState(quality);

            graphicsContext.SetPipelineState(ps);

            graphicsContext.WriteConstantBuffer(constantBuffer, ref settings);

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

        /// <summary>
        /// The constant buffer is created from this struct's type, so its field order is the layout
        /// the shader reads.
        /// </summary>
        public struct Settings
        {
            public Vector2 invSize; 
            public int PreserveAlpha;
        }
    }
}
