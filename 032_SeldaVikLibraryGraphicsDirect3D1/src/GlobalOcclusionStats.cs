/*
 * Measures how many samples the GPU wrote during each frame, from the context's begin-frame event
 * to its end-of-evaluate event, and exposes the latest finished count to the graph. The
 * constructor creates one occlusion query and hooks three context events to it: begin-frame opens
 * the query, end-evaluate closes it, and end-frame tries to read the result. A read that is not
 * ready leaves the stored count unchanged, so Get may report a count from an earlier frame.
 * Dispose unhooks the handlers before it frees the query.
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
    public class GlobalOcclusionStats : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IFlareContext flareContext;
        OcclusionQuery query;

        /// <summary>
        /// Last count read from the query; it is zero until the first read succeeds.
        /// </summary>
        long queryResult;

        public GlobalOcclusionStats(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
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

            query = this.graphicsDevice.Queries.CreateOcclusion();

            this.flareContext.OnBeginFrame += Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate += Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += Context_OnEndFrame;
        }

        [Metadata(
            "flt.library.graphics.direct3d11.dbg.occlusion",
            "Occlusion",
            "Direct3D11",
            SubCategory = "Global",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public void Get(out int PixelsWritten)
        {
            // Copies the cached count and does not touch the GPU, so calling it more than once in
            // a frame gives the same value.
            PixelsWritten = (int)queryResult;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.BeginOcclusion(query);
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.EndOcclusion(query);
        }

        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            long result;
            if (graphicsDevice.GraphicsContext.Queries.TryGetOcclusion(query, out result))
            {
                // Written only when TryGetOcclusion returns true; a false return keeps the
                // previous frame's count.
                queryResult = result;
            }
        }

        public void Dispose()
        {
            flareContext.OnBeginFrame -= Context_OnBeginFrame;
            flareContext.OnEndEvaluate -= Context_OnEndEvaluate;
            flareContext.OnEndFrame -= Context_OnEndFrame;

            query.Dispose();
        }


    }
}
