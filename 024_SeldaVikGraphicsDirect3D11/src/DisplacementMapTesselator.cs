using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Direct3D;
using System;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// A displacement mapping scene tesselatior implement.
    /// </summary>
    public class DisplacementMapTesselator : SceneRenderer.IDirect3D11Tesselator, IDisposable
    {
        #region ConstantBufferData

        /// <summary>
        /// Shader constant buffer description that is used by the tesselator.
        /// </summary>
        public struct cbFactors
        {
            /// <summary>
            /// Edge and inside factors.
            /// </summary>
            public Vector4 tesselFactors;

            /// <summary>
            /// Displacement map mip level.
            /// </summary>
            public float heightMapMipLevel;

            /// <summary>
            /// Displacement map multiplier.
            /// </summary>
            public float heightScale;
        }

        #endregion //ConstantBufferData

        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private SceneRenderer.TesselatorShaders shaders;
        private bool enabled;

        /// <summary>
        /// The displacement factors.
        /// </summary>
        public cbFactors Factors;
        private DynamicConstantBuffer factorBuffer;
        private Texture2dReadView displacementMapTexture;

        /// <inheritdoc/>
        public bool Enabled { get => enabled && displacementMapTexture != null; set => enabled = value; }

        /// <inheritdoc/>
        public PrimitiveTopology Topology { get; set; }

        /// <inheritdoc/>
        public HullShaderResource HullShader => shaders.GetHullShader(TesselationMode);

        /// <inheritdoc/>
        public DomainShaderResource DomainShader => shaders.GetDomainShader(TesselationMode);

        /// <summary>
        /// The tesselation mode.
        /// </summary>
        public TesselationMode TesselationMode;

        /// <summary>
        /// The displacement texture.
        /// </summary>
        public Texture2dReadView DisplacementMapTexture { set => displacementMapTexture = value; }

        /// <summary>
        /// Creates a new instance of <see cref="DisplacementMapTesselator"/>.
        /// </summary>
        /// <param name="graphicsDevice"> The graphics device. </param>
        public DisplacementMapTesselator(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.factorBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbFactors>();
            this.Topology = PrimitiveTopology.PatchListWith3ControlPoints;
            this.shaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<SceneRenderer.TesselatorShaders>();
        }

        /// <summary>
        /// Setups the tesselction stage.
        /// </summary>
        /// <param name="graphicsContext"> The graphics context. </param>
        public void Setup(Direct3D11GraphicsContext graphicsContext)
        {
            // Constant buffer slot 0 is shared by the hull and domain stages, so both stages read
            // the same factors.
            graphicsContext.ResourceBindings.AttachConstantBuffer(factorBuffer, 0, ResourceBindingStageFlags.Hull | ResourceBindingStageFlags.Domain);
            graphicsContext.ResourceBindings.AttachTextureReadView(displacementMapTexture, 0, ResourceBindingStageFlags.Domain);
            // Point sampling reads exact texels at the mip level named in Factors, without
            // filtering between them.
            graphicsContext.ResourceBindings.AttachSampler(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.PointWrap), 0, ResourceBindingStageFlags.Domain);
        }

        /// <summary>
        /// Cleans up after the tesselation stage.
        /// </summary>
        /// <param name="graphicsContext"> The graphics context. </param>
        public void Clean(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Domain);
        }

        /// <inheritdoc/>
        public void Apply(Direct3D11GraphicsContext graphicsContext, int renderIndex)
        {
            // Factors is passed by ref to avoid a copy; the buffer receives its value as it is at
            // this call.
            graphicsContext.WriteConstantBuffer<cbFactors>(factorBuffer, ref Factors);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref factorBuffer);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
