/*
 * Wraps two GPU buffers for one selection of particle IDs: an append buffer of ints sized for
 * maxElementCount entries, and a small raw buffer that receives its count. A shader fills the IDs
 * through BindWrite or BindAppend. UpdateCounter then copies the append buffer's hidden counter
 * into the count buffer, and BindRead or BindCounter exposes the result to later shaders.
 */
namespace EvveTo.Particles
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;

    public class ParticleSelection : System.IDisposable
    {
        private readonly RenderDevice device;
        
        public ParticleSelection(RenderDevice device, int maxElementCount)
        {
            this.device = device;
            this.selectionBuffer = DX11StructuredBuffer.CreateAppend<int>(this.device, maxElementCount);
            this.selectionCountBuffer = DX11RawBuffer.CreateWriteable(this.device, 16, new RawBufferBindings(false, false, eRawBufferWriteMode.Default));
        }

        internal DX11StructuredBuffer SelectionBuffer
        {
            get
            {
                return this.selectionBuffer;
            }
        }

        private DX11StructuredBuffer selectionBuffer;
        private DX11RawBuffer selectionCountBuffer;

        public void BindWrite(EffectInstance effect)
        {
            effect.SetBySemantic("RWSELECTIONIDBUFFER", this.selectionBuffer.UnorderedView);
        }

        public void BindAppend(EffectInstance effect, int initialCount)
        {
            // Binds the same unordered view as BindWrite but under the append semantic, passing
            // initialCount along for its append counter.
            effect.SetBySemantic("APPENDSELECTIONIDBUFFER", this.selectionBuffer.UnorderedView, initialCount);
        }

        public void BindRead(EffectInstance effect)
        {
            effect.SetBySemantic("SELECTIONCOUNTBUFFER", this.selectionCountBuffer.ShaderView);
            effect.SetBySemantic("SELECTIONIDBUFFER", this.selectionBuffer.ShaderView);
        }

        public void BindCounter(EffectInstance effect)
        {
            effect.SetBySemantic("SELECTIONCOUNTBUFFER", this.selectionCountBuffer.ShaderView);
        }

        public void UpdateCounter(RenderContext context)
        {
            // CopyStructureCount writes the append view's current counter at byte offset 0 of the
            // count buffer. It must run after the appending pass and before any shader reads
            // SELECTIONCOUNTBUFFER, or readers see a stale count.
            context.Context.CopyStructureCount(this.selectionCountBuffer.Buffer, 0, this.selectionBuffer.UnorderedView);
        }

        public void Dispose()
        {
            this.selectionBuffer.Dispose();
            this.selectionCountBuffer.Dispose();
        }
    }
}
