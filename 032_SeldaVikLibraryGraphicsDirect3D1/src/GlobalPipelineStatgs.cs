/*
 * Collects Direct3D 11 pipeline statistics for each frame: input-assembler primitive and vertex
 * counts, shader invocation counts for each stage, and clipper counts. It covers the work from the
 * context's begin-frame event to its end-evaluate event. The constructor creates one
 * pipeline-statistics query, and that query is reused every frame: begin-frame begins it,
 * end-evaluate ends it, and end-frame tries to fetch the data. When the data is not yet available,
 * the previous struct is kept, so Get can lag one or more frames behind. Dispose detaches the
 * three handlers and then releases the query.
 */
using SeldaVik.API;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Queries;
using SeldaVik.Runtime.Attributes;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GlobalPipelineStatgs : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IFlareContext flareContext;
        PipelineStatisticsQuery query;

        /// <summary>
        /// Snapshot from the most recent successful TryGetPipelineStats call; it holds default
        /// values until the first read succeeds.
        /// </summary>
        QueryDataPipelineStatistics queryResult;

        public GlobalPipelineStatgs(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
        {
            if (flareContext == null)
            {        
                throw new ArgumentNullException(nameof(flareContext));
            }

            if (graphicsDevice == null)
            {
                throw new ArgumentNullException(nameof(graphicsDevice));
            }

            this.flareContext = flareContext;
            this.graphicsDevice = graphicsDevice;

            query = this.graphicsDevice.Queries.CreatePipelineStats();

            this.flareContext.OnBeginFrame += Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate += Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += Context_OnEndFrame;
        }

        [Metadata(
            "flt.library.graphics.direct3d11.dbg.pipelinestats",
            "PipelineStatistics",
            "Direct3D11",
            SubCategory = "Global",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public void Get(out int InputPrimitiveCount, out int InputVerticesCount,
                out int VertexInvocationCount,
                out int HullInvocationCount, out int DomainInvocationCount,
                out int GeometryInvocationCount,
                out int PixelInvocationCount, out int ComputeInvocationCount,
                out int RasterizedPrimitives, out int RenderedPrimitives
            )
        {
            // Every output is narrowed to int from the same snapshot, so all ten values in one
            // call describe the same measured frame.
            InputPrimitiveCount = (int)queryResult.IAPrimitiveCount;
            InputVerticesCount = (int)queryResult.IAVerticeCount;
            VertexInvocationCount = (int)queryResult.VSInvocationCount;

            // Hull and domain invocations count only when tessellation runs; geometry, pixel and
            // compute counts come from the same snapshot.
            HullInvocationCount = (int)queryResult.HSInvocationCount;
            DomainInvocationCount = (int)queryResult.DSInvocationCount;

            GeometryInvocationCount = (int)queryResult.GSInvocationCount;

            PixelInvocationCount = (int)queryResult.PSInvocationCount;

            ComputeInvocationCount = (int)queryResult.CSInvocationCount;

            // CInvocationCount counts primitives sent to the rasterizer, and CPrimitiveCount
            // counts those that were rendered. That is why they map to RasterizedPrimitives and
            // RenderedPrimitives.
            RasterizedPrimitives = (int)queryResult.CInvocationCount;
            RenderedPrimitives = (int)queryResult.CPrimitiveCount;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.BeginPipelineStats(query);
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.EndPipelineStats(query);
        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            QueryDataPipelineStatistics result;
            if (graphicsDevice.GraphicsContext.Queries.TryGetPipelineStats(query, out result))
            {
                // Replaces the snapshot only on success; otherwise the outputs keep reporting the
                // last completed result.
                queryResult = result;
            }
        }

        public void Dispose()
        {
            flareContext.OnBeginFrame -= Context_OnBeginFrame;
            flareContext.OnEndEvaluate -= Context_OnEndEvaluate;
            flareContext.OnEndFrame -= Context_OnEndFrame;

            // The query is released after the handlers are removed, so no later frame event begins
            // or ends it.
            query.Dispose();
        }


    }
}
