/*
 * Renders an input texture with a pipeline chosen by reference channel and threshold mode. A
 * reference value and pass and fail colors reach the shader through a constant buffer. Prepare
 * fills the data struct, sizes the holder's output to the input, binds the input into slot 0 and
 * picks the pipeline. Apply, given a graphics context, sets that pipeline, uploads the data,
 * attaches the table, draws through the holder and detaches. Prepare must come first and again
 * whenever any of its arguments change.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Graphics;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.DXGI;



namespace SeldaVik.Library.Graphics.Direct3D11
{
    public class ThresholdEffect : IDisposable
    {

        /// <summary>
        /// Three 16-byte Vector4 fields packed in order with no padding, 48 bytes. The colors map
        /// RGBA to XYZW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct cbuffer
        {
            public Vector4 referenceValue;
            public Vector4 passValue;
            public Vector4 failValue;
        }


        private Direct3D11GraphicsDevice graphicsDevice;

        private ThresholdShaders shaders;

        private DynamicConstantBuffer constantBuffer;

        private SinglePassEffectHolder effectHolder;

        private ResourceBindingTable resourceTable;

        /// <summary>
        /// Uploaded by Apply exactly as the last Prepare left it.
        /// </summary>
        private cbuffer data;

        private PipelineState pipelineState;

        public Texture2dReadView ReadView => effectHolder.ReadView;

        public ThresholdEffect(Direct3D11GraphicsDevice graphicsDevice)

        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            this.graphicsDevice = graphicsDevice;

            constantBuffer = this.graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<cbuffer>();

            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() =>
            {
                return new ThresholdShaders(this.graphicsDevice);
            });

            effectHolder = new SinglePassEffectHolder(this.graphicsDevice);


            // Only the texture in slot 0 changes per Prepare; the linear-clamp sampler and the
            // constant buffer are fixed in the table when it is built.
            resourceTable = new ResourceBindingTableBuilder()
                .AddShaderResourcesEntry(0, 1, ResourceBindingStageFlags.Pixel)
                .AddStaticSamplerEntry(graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.LinearClamp).NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .AddStaticConstantBufferEntry(constantBuffer.NativePointer, 0, ResourceBindingStageFlags.Pixel)
                .Build();
        }


        public void Prepare(Texture2dReadView input, 
            ThresholdShaders.ReferenceChannel referenceChannel, 
           ThresholdShaders.ThresholdMode mode,
            float referenceValue, Color4 passColor, Color4 failColor)
        {
            // A fresh struct each call, so nothing from an earlier call survives. The scalar
            // reference is replicated into all four components, e.g. 0.5 becomes (0.5, 0.5, 0.5,
            // 0.5).
            data = new cbuffer()
            {
                failValue = (Vector4)failColor,
                passValue = (Vector4)passColor,
                referenceValue = new Vector4(referenceValue)
            };

            // Output matches the input size. input must be non-null, since its Size and View are
            // read here.
            effectHolder.SetProperties(input.Size);

            resourceTable.SetShaderResource(0, 0, input.View.NativePointer);

            // Chosen here rather than in Apply, so Apply just uses the state from the latest
            // Prepare.
            pipelineState = shaders.GetPipelineState(referenceChannel, mode);
        }
        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {

            graphicsContext.SetPipelineState(pipelineState);

            graphicsContext.WriteConstantBuffer(constantBuffer, ref data);

            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);

            effectHolder.Apply(graphicsContext);

            // Detaching after the draw keeps the input texture and buffer from staying bound for
            // later passes.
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
