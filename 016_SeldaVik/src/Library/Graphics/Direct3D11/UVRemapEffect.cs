/*
 * Renders a pass that reads a color texture and a UV texture together, as a two-step pass driven
 * by the caller. Prepare picks the output size from one of the two textures, binds both into the
 * resource table, fetches the pipeline and computes a two-component coordinate scale. Apply, given
 * a graphics context, sets the pipeline, uploads the scale, attaches the table, draws and
 * detaches. Prepare must run first, since Apply only uses what it stored.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using SharpDX.DXGI;
using SharpDX;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class UVRemapEffect : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private UVRemapShaders shaders;

        private DynamicConstantBuffer constantBuffer;

        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;

        private PipelineState pipelineState;

        /// <summary>
        /// Coordinate scale uploaded by Apply: either the reciprocal of the color texture's size or
        /// (1, 1).
        /// </summary>
        private Vector2 cbufferData;
        public Texture2dReadView ReadView => effectHolder.ReadView;

        public UVRemapEffect(Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<Vector3>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new UVRemapShaders(this.graphicsDevice);
            });

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);


            // Two shader resources share slot 0: index 0 takes the color texture and index 1 the
            // UV texture.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 2, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }

        public void Prepare(Texture2dReadView colorTexture, Texture2dReadView uvTexture, bool sizeAsColor, bool uvInPixelCoordinates)
        {
            // True sizes the output like the color texture, false like the UV texture. Both
            // textures must be non-null, because each is read below regardless.
            if (sizeAsColor)
                effectHolder.SetProperties(colorTexture.Size);
            else
                effectHolder.SetProperties(uvTexture.Size);

            resourceTable.SetShaderResource(0, 0, colorTexture.View.NativePointer);
            resourceTable.SetShaderResource(0, 1, uvTexture.View.NativePointer);

            pipelineState = shaders.GetPipelineState();

            // For a 1920x1080 color texture this gives (1/1920, 1/1080), about (0.000521,
            // 0.000926). A zero width or height yields float infinity rather than an exception.
            if (uvInPixelCoordinates)
            {
                cbufferData.X = 1f / colorTexture.Size.Width;
                cbufferData.Y = 1f / colorTexture.Size.Height;
            }
            else
            {
                cbufferData.X = 1f;
                cbufferData.Y = 1f;
            }
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {

            graphicsContext.SetPipelineState(pipelineState);

            graphicsContext.WriteConstantBuffer(constantBuffer, ref cbufferData);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            // Detaching after the draw keeps both textures from staying bound for later passes.
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }
        public void Dispose()
        {
            constantBuffer.Dispose();
            effectHolder.Dispose();
            resourceTable.Dispose();

            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }
    }
}
