/*
 * Times the GPU work of each frame with one time-range query. The query begins at the context's
 * begin-frame event and ends at its end-evaluate event, and its elapsed span is read back at
 * end-frame. The span is cached in gpuTime, which Timestamp returns without querying the GPU. If
 * the data is not ready yet, the earlier value stays, so the reported time can belong to an older
 * frame. Dispose removes the three subscriptions before it frees the query.
 */
using SeldaVik.API;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Queries;
using SeldaVik.Runtime.Attributes;
using System;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class GlobalTimestamp : IDisposable
    {
        Direct3D11GraphicsDevice graphicsDevice;
        IFlareContext flareContext;
        SingleTimeRangeQuery query;

        /// <summary>
        /// Elapsed GPU time from the last successful read; TimeSpan.Zero before that.
        /// </summary>
        TimeSpan gpuTime;

        public GlobalTimestamp(IFlareContext flareContext, Direct3D11GraphicsDevice graphicsDevice)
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

            query = this.graphicsDevice.Queries.CreateTimeRange();

            this.flareContext.OnBeginFrame += Context_OnBeginFrame;
            this.flareContext.OnEndEvaluate += Context_OnEndEvaluate;
            this.flareContext.OnEndFrame += Context_OnEndFrame;
        }

        [Metadata(
            "flt.library.graphics.direct3d11.dbg.timestamp",
            "Timestamp",
            "Direct3D11",
            SubCategory = "Global",
            Author = "daldetro",
            Help = ""
        )]
        [Operator(false)]
        public TimeSpan Timestamp()
        {
            // Returns the cached span only, so the cost per call does not depend on the GPU.
            return gpuTime;
        }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.BeginTimeRange(query);
        }

        private void Context_OnEndEvaluate(object sender, EventArgs e)
        {
            graphicsDevice.GraphicsContext.Queries.EndTimeRange(query);
        }
        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            TimeSpan result;
            if (graphicsDevice.GraphicsContext.Queries.TryGetTimeRange(query, out result))
            {
                // Overwritten only when TryGetTimeRange reports success.
                gpuTime = result;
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
