/*
 * Advances a TextureQueue by one step using the "misc.Texture2dQueue" shader. A full-screen draw
 * first copies the read texture into the write texture through the "OffsetData" technique. A
 * compute pass then writes the new DataBuffer values into column Offset of the write texture.
 * Finally queue.Increment swaps the textures.
 */
namespace SeldaVik.Core.DX11.Rendering.Misc {
    using SeldaVik.DX11;
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SharpDX.Direct3D11;
    using SharpDX;

    public class TextureQueueProcessor {
        readonly RenderDevice device;
        EffectInstance shader;
        public TextureQueueProcessor(RenderDevice device,int count, int size) {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, @"misc.Texture2dQueue", null);
        }
        public void Dispose() {
           this.shader.Dispose();
        }
 
        public void Apply(RenderContext context, TextureQueue queue) {
            // The write texture is bound as the render target only for the draw and is popped
            // before it is bound as an unordered view for the compute pass.
            context.RenderTargetStack.Push(queue.DataTextureWrite);
            context.ClearPipelineStages();
            device.Primitives.ApplyFullTriVS(context);
            shader.SelectTechnique("OffsetData");
            shader.SetBySemantic("INPUTTEXTURE", queue.DataTextureRead.ShaderView);
            shader.ApplyPass(context, 0);
            device.Primitives.FullScreenTriangle.Draw(context);
            context.RenderTargetStack.Pop();

            shader.SelectTechnique("AppendData");
            shader.SetBySemantic("DATABUFFER", queue.DataBuffer.ShaderView);
            shader.SetBySemantic("RWDATATEXTURE", queue.DataTextureWrite.UnorderedView);
            shader.SetBySemantic("DATACOUNT", queue.QueueCount);
            // Uses the Offset value from before this call's Increment. The first Apply after a
            // Reset writes column 0.
            shader.SetBySemantic("WRITECOLUMN", queue.Offset);
            shader.ApplyPass(context, 0);
            // One thread index per queue row. QueueCount 70 gives (70 + 63) / 64 = 2 groups.
            int dx = (queue.QueueCount + 63) / 64;
            context.Context.Dispatch(dx, 1, 1);
            context.CleanUpCS();
            queue.Increment();
        }
    }
}
