// Stand-in for FeralTic's PipelineQuery (the FeralTic DX11 layer, see README.md): a pipeline
// statistics query on the SharpDX stand-in, read after Stop (nothing is drawn, so it counts zero).
using System;
using SharpDX.Direct3D11;

namespace FeralTic.DX11
{
    public class PipelineQuery : IDisposable
    {
        private readonly Query query;

        public PipelineQuery(DxDevice device)
        {
            this.query = new Query(device.Device, new QueryDescription() { Type = QueryType.PipelineStatistics });
        }

        public QueryDataPipelineStatistics Statistics { get; private set; }

        public void Start(RenderContext context)
        {
            context.Context.Begin(this.query);
        }

        public void Stop(RenderContext context)
        {
            context.Context.End(this.query);
        }

        public void GetData(RenderContext context)
        {
            this.Statistics = context.Context.GetData<QueryDataPipelineStatistics>(this.query);
        }

        public void Dispose()
        {
            this.query.Dispose();
        }
    }
}
