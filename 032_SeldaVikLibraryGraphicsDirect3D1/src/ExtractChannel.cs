/*
 * A one-pass node that draws the input texture through a pipeline chosen by colour channel. A
 * shader collection comes from the device's factory with shared storage preferred. A
 * SinglePassEffectHolder supplies the output view, and a resource binding table carries the input
 * view to the pixel stage. Each Apply sizes the holder to the input, binds the input, sets the
 * pipeline, draws and unbinds. Dispose returns the shaders to the factory and disposes the holder
 * and the table.
 */
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SeldaVik.Runtime.Attributes;
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class ExtractChannel : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;

        ExtractChannelShaders shaders;
        SinglePassEffectHolder effectHolder;

        /// <summary>
        /// Pixel-stage shader resource table. The input view's native pointer is written into it on
        /// every call.
        /// </summary>
        ResourceBindingTable resourceTable;

        public ExtractChannel(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection(() => new ExtractChannelShaders(this.graphicsDevice), SchaderCollectionStorage.PreferShared);

            this.effectHolder = new SinglePassEffectHolder(this.graphicsDevice);
            this.resourceTable = new ResourceBindingTableBuilder().AddShaderResourcesEntry(0,1, ResourceBindingStageFlags.Pixel).Build();
        }

        [Metadata(
            "flt.library.graphics.direct3d11.compositing.extractChannel",
            "ExtractChannel",
            "Direct3D11",
            SubCategory = "Compositing",
            Author = "daldetro",
            Help = ""
            )]
        [Operator(false)]
        [Content("Output", ContentAttributeType.Texture)]
        public Texture2dReadView Apply(
            [Default(true)] bool enabled,
            Texture2dReadView input,
            ColorChannel colorChannel
            )
        {
            if (input == null) return null;
            if (!enabled) return input;

            // The holder is given the input's size before the draw.
            this.effectHolder.SetProperties(input.Size);

            this.resourceTable.SetShaderResource(0,0, input.View.NativePointer);

            var context = this.graphicsDevice.GraphicsContext;
            var pipeline = this.shaders.GetPipelineState(colorChannel, false);

            context.SetPipelineState(pipeline);

            // Attach and detach bracket the holder's Apply, so the input table is bound only
            // around that draw.
            context.ResourceBindings.AttachTable(ref this.resourceTable);
            this.effectHolder.Apply(context);
            context.ResourceBindings.DetachTable(ref this.resourceTable);

            return this.effectHolder.ReadView;
        }

        public void Dispose()
        {
            // The shaders came from the factory, so they are released through it rather than
            // disposed here.
            this.graphicsDevice.ShaderCollectionFactory.Release(this.shaders);

            this.effectHolder.Dispose();
            this.resourceTable.Dispose();
        }
    }
}
