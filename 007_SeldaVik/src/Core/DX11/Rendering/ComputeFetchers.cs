/*
 * Compute vertex fetchers pick which vertices a compute pass visits, and they all follow one
 * three-step contract. The Macro property sets VERTEX_FETCH_MODE when the shader is compiled.
 * PreProcess prepares the indirect dispatch arguments. Dispatch binds the count buffers, applies
 * pass 0 and issues DispatchIndirect. Mode 0 walks every vertex of the geometry, and mode 1 walks
 * the vertices of one pass or a range of passes through the geometry's PassCounter. Mode 2 walks
 * only the vertices that a selector keeps, using count and dispatch buffers the fetcher owns.
 */
using SharpDX.Direct3D;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11.Resources;
using System;
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace SeldaVik.Core.DX11.Rendering
{
    /// <summary>
    /// Fetches all vertices using the geometry's own vertex dispatcher, so no per-frame preparation
    /// is needed.
    /// </summary>
    public class DefaultVertexFetcher : IComputeVertexFetcher
    {

        public ShaderMacro Macro
        {
            get
            {
                // A new macro is built on every get; the value "0" must match the fetch mode the
                // shader expects.
                var m_macro = new ShaderMacro("VERTEX_FETCH_MODE", "0");
                return m_macro;
            }
        }

        /// <summary>
        /// Left empty because Dispatch reads geometry.VertexDispatcher, which is prepared outside
        /// this fetcher.
        /// </summary>
        public void PreProcess(RenderContext context, StructuredGeometry geometry)
        {

        }

        public IComputeVertexBinder CreateBinder(EffectInstance effect)
        {
            return new DefaultVertexBinder(effect);
        }

        public void Dispatch(RenderContext context, EffectInstance effect, StructuredGeometry geometry)
        {
           
            effect.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Vertices.VertexCountBuffer.ShaderView);
            effect.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geometry.VertexDispatcher.ArgumentBuffer, 0);
        }

    }

    /// <summary>
    /// Fetches the vertices of passes StartPassIndex to EndPassIndex. It shares mode 1 and the same
    /// shader bindings with PassOffsetVertexFetcher.
    /// </summary>
    public class PassRangeVertexFetcher : IComputeVertexFetcher
    {
        public int StartPassIndex { get; set; } = 0;
        public int EndPassIndex { get; set; } = 0;

        public ShaderMacro Macro
        {
            get
            {
                var m_macro = new ShaderMacro("VERTEX_FETCH_MODE", "1");
                return m_macro;
            }
        }

        public void PreProcess(RenderContext context, StructuredGeometry geometry)
        {
            // Builds the range's dispatch arguments in the PassCounter, which Dispatch then uses
            // for DispatchIndirect.
            geometry.PassCounter.ConstructRangeDispatcher(context, StartPassIndex, EndPassIndex);
        }

        public void Dispatch(RenderContext context, EffectInstance effect, StructuredGeometry geometry)
        {
            // The start pass is sent as the offset, so the shader indexes the pass prefix buffer
            // relative to the first pass of the range.
            effect.SetBySemantic("OFFSETPASSINDEX", StartPassIndex);
            effect.SetBySemantic("PASSPREFIXBUFFER", geometry.PassCounter.PassCountBuffer.ShaderView);
            effect.SetBySemantic("VERTEXCOUNTBUFFER", geometry.PassCounter.VertexCountBuffer.ShaderView);
            effect.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geometry.PassCounter.VertexDispatcher.ArgumentBuffer, 0);
        }
    }

    /// <summary>
    /// Fetches only the vertices whose ids the selector writes into its FilteredBuffer. The count
    /// buffer and the dispatch argument buffer are owned here and released in Dispose; the selector
    /// is not disposed.
    /// </summary>
    public class PredicatedVertexFetcher : IComputeVertexFetcher, IDisposable
    {
        private readonly PredicatedVertexSelector selector;
        private readonly DX11RawBuffer vertexcountbuffer;
        private readonly DispatchIndirectBuffer vertexIndirectDispatch;

        public PredicatedVertexFetcher(RenderDevice device, PredicatedVertexSelector selector)
        {
            this.selector = selector;
            // A 16-byte raw buffer; CopyStructureCount writes the filtered count into its first
            // four bytes.
            vertexcountbuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings {
                WriteMode=eRawBufferWriteMode.Counter
            }); ;
            vertexIndirectDispatch = new DispatchIndirectBuffer(device);
        }



        public ShaderMacro Macro
        {
            get
            {
                var m_macro = new ShaderMacro("VERTEX_FETCH_MODE", "2");
                return m_macro;
            }
        }

        public void PreProcess(RenderContext context, StructuredGeometry geometry)
        {
            // The order matters: the selector fills FilteredBuffer, its hidden append counter is
            // copied into vertexcountbuffer, and the geometry turns that count into dispatch
            // arguments.
            selector.Apply(context, geometry);
            context.Context.CopyStructureCount(vertexcountbuffer.Buffer, 0, selector.FilteredBuffer.UnorderedView);
            geometry.UpdateVertexDispatcher(context, vertexcountbuffer, vertexIndirectDispatch);
        }   

        public void Dispatch(RenderContext context, EffectInstance effect, StructuredGeometry geometry)
        {

            effect.SetBySemantic("FILTEREDVERTEXCOUNTERBUFFER", vertexcountbuffer.ShaderView);
            effect.SetBySemantic("VERTEXIDBUFFER", selector.FilteredBuffer.ShaderView);
            effect.ApplyPass(context, 0);
            context.Context.DispatchIndirect(vertexIndirectDispatch.ArgumentBuffer, 0);
            // Releases the selector's filter only after the dispatch that reads FilteredBuffer has
            // been recorded.
            selector.UnlockFilter();
        }

        public void Dispose()
        {
            vertexcountbuffer.Dispose();
            vertexIndirectDispatch.Dispose();
        }
    }

    /// <summary>
    /// Fetches the vertices of the single pass PassIndex, using the same mode 1 shader bindings as
    /// the range fetcher.
    /// </summary>
    public class PassOffsetVertexFetcher : IComputeVertexFetcher
    {
        public int PassIndex { get; set; } = 0;

        public ShaderMacro Macro
        {
            get
            {
                var m_macro = new ShaderMacro("VERTEX_FETCH_MODE", "1");
                return m_macro;
            }
        }

        public void PreProcess(RenderContext context, StructuredGeometry geometry)
        {
            // Builds dispatch arguments for just this pass in the PassCounter before Dispatch
            // consumes them.
            geometry.PassCounter.ConstructDispatcher(context, PassIndex);
        }

        public void Dispatch(RenderContext context, EffectInstance effect, StructuredGeometry geometry)
        {
            effect.SetBySemantic("OFFSETPASSINDEX", PassIndex);
            effect.SetBySemantic("PASSPREFIXBUFFER", geometry.PassCounter.PassCountBuffer.ShaderView);
            effect.SetBySemantic("VERTEXCOUNTBUFFER", geometry.PassCounter.VertexCountBuffer.ShaderView);
            effect.ApplyPass(context, 0);
            context.Context.DispatchIndirect(geometry.PassCounter.VertexDispatcher.ArgumentBuffer, 0);
        }
    }
}
