/*
 * Records per-pass vertex counts on the GPU and turns one pass, or a range of passes, into an
 * indirect dispatch. Each AppendPass runs a single thread group that writes the given raw vertex
 * counter into passcountbuffer at the current pass index, then advances the CPU-side counter.
 * ResetCounter starts over at index 0. ConstructDispatcher and ConstructRangeDispatcher read that
 * table to write dispatch arguments and one vertex count, then refresh the dispatcher with
 * UpdateArgumentBuffer. Everything is recorded on the given context in call order, so passes must
 * be appended before a dispatcher that reads them is built.
 */
using System;

using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.DX11;

using SharpDX;
using SharpDX.DXGI;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;

namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Class used by the Geometry Builder to build and construct an dispatch vertex buffer.
    /// </summary>
    public class VertexPassCounter : IDisposable
    {
        private readonly RenderDevice device;
        private EffectInstance shader;

        /// <summary>
        /// Assigned once in the constructor despite the null initializer; 1024 entries, one slot
        /// per pass index.
        /// </summary>
        private readonly DX11StructuredBuffer passcountbuffer = null;
        private DispatchIndirectBuffer vertexIndirectDispatch = null;
        /// <summary>
        /// A single uint that receives the vertex count written by the dispatcher passes.
        /// </summary>
        private readonly DX11StructuredBuffer vertexCountBuffer = null;

        public DispatchIndirectBuffer VertexDispatcher
        {
            get { return vertexIndirectDispatch; }
        }

        public DX11StructuredBuffer PassCountBuffer
        {
            get { return passcountbuffer; }
        }

        public DX11StructuredBuffer VertexCountBuffer
        {
            get { return vertexCountBuffer; }
        }

        /// <summary>
        /// CPU-side index of the next slot to write in passcountbuffer; it is not bounded against
        /// the buffer's 1024 entries here.
        /// </summary>
        int passcounter = 0;
        public int CurrentPass
        {
            get { return passcounter; }
        }

        public VertexPassCounter(RenderDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");

            this.device = device;
            // The 12-byte stride gives each pass three 32-bit values.
            this.passcountbuffer = DX11StructuredBuffer.CreateWriteable(this.device, 1024, 12);
            this.vertexIndirectDispatch = new DispatchIndirectBuffer(this.device);
            this.vertexCountBuffer = DX11StructuredBuffer.CreateWriteable<uint>(this.device, 1);
            
            shader = ShaderManager.Instance.GetShaderInstance(this.device, "modifiers.compute.BuildVertexOffsetBuffer");
        }

        public void ResetCounter()
        {
            // Only the CPU index is reset; earlier table entries remain until later appends
            // overwrite them.
            passcounter = 0;
        }

        /// <summary>
        /// Appends a Pass onto the counter system to enumerate the thread ribbons.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="vertexcountbuffer"></param>
        public void AppendPass(RenderContext context, DX11RawBuffer vertexcountbuffer)
        {
            shader.SelectTechnique("PushVertexPass");

            // The index is read before the increment below, so the first append writes slot 0 and
            // leaves the counter at 1.
            shader.SetBySemantic("PASSINDEX", passcounter);
            shader.SetBySemantic("VERTEXCOUNTERBUFFER", vertexcountbuffer.ShaderView);
            shader.SetBySemantic("RWPASSPREFIXBUFFER", passcountbuffer.UnorderedView);

            shader.ApplyPass(context, 0);
            // One thread group is enough because each append handles a single table entry.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();

            passcounter++; //increment the pass counter.
        }

        /// <summary>
        /// Construct an Indirect Dispatch to bind to the vertex offsets.
        /// </summary>
        /// <param name="context"></param>
        public void ConstructDispatcher(RenderContext context, int passindex)
        {
            shader.SelectTechnique("GenerateDispatchCall");

            // Only the table entry at passindex feeds the dispatch arguments and vertex count.
            shader.SetBySemantic("PASSSTARTINDEX", passindex);
            shader.SetBySemantic("PASSPREFIXBUFFER", passcountbuffer.ShaderView);
            shader.SetBySemantic("RWVERTEXDISPATCHBUFFER", vertexIndirectDispatch.WriteBuffer.UnorderedView);
            shader.SetBySemantic("RWVERTEXCOUNTBUFFER", vertexCountBuffer.UnorderedView);
            shader.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();

           
            // Must follow the dispatch, so the argument buffer is refreshed from what the shader
            // just wrote.
            vertexIndirectDispatch.UpdateArgumentBuffer(context);
        }

        /// <summary>
        /// Construct an Indirect Dispatch across a range of passes to bind to the vertex offsets.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="startpassindex"> </param>
        /// <param name="endpassindex"> </param>
        public void ConstructRangeDispatcher(RenderContext context, int startpassindex, int endpassindex)
        {
            shader.SelectTechnique("GenerateDispatchCallRange");

            // Both bounds are passed to the shader, which combines the table entries between them.
            shader.SetBySemantic("PASSSTARTINDEX", startpassindex);
            shader.SetBySemantic("PASSENDINDEX", endpassindex);
            shader.SetBySemantic("PASSPREFIXBUFFER", passcountbuffer.ShaderView);            
            shader.SetBySemantic("RWVERTEXDISPATCHBUFFER", vertexIndirectDispatch.WriteBuffer.UnorderedView);
            shader.SetBySemantic("RWVERTEXCOUNTBUFFER", vertexCountBuffer.UnorderedView);
            shader.ApplyPass(context, 0);

            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();


            // Same refresh as the single-pass dispatcher, done after the range pass.
            vertexIndirectDispatch.UpdateArgumentBuffer(context);
        }

        public void Dispose()
        {
            // Releases the pass table, the dispatcher and the effect instance.
            passcountbuffer.Dispose();
            vertexIndirectDispatch.Dispose();
            shader.Dispose();
        }
    }

   
}
