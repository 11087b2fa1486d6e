// Stand-in for FeralTic's TimeStampQuery (the FeralTic DX11 layer, see README.md): two timestamp
// queries inside a disjoint query on the SharpDX stand-in; Elapsed is the time between Start and
// Stop in milliseconds.
using System;
using SharpDX.Direct3D11;

namespace FeralTic.DX11.Queries
{
    public class TimeStampQuery : IDisposable
    {
        private readonly Query disjoint;
        private readonly Query start;
        private readonly Query end;

        public TimeStampQuery(DxDevice device)
        {
            this.disjoint = new Query(device.Device, new QueryDescription() { Type = QueryType.TimestampDisjoint });
            this.start = new Query(device.Device, new QueryDescription() { Type = QueryType.Timestamp });
            this.end = new Query(device.Device, new QueryDescription() { Type = QueryType.Timestamp });
        }

        public float Elapsed { get; private set; }

        public void Start(RenderContext context)
        {
            context.Context.Begin(this.disjoint);
            context.Context.End(this.start);
        }

        public void Stop(RenderContext context)
        {
            context.Context.End(this.end);
            context.Context.End(this.disjoint);
        }

        /// <summary>
        /// A disjoint interval (the clock changed) keeps the previous Elapsed.
        /// </summary>
        public void GetData(RenderContext context)
        {
            var data = context.Context.GetData<QueryDataTimestampDisjoint>(this.disjoint);
            if (data.Disjoint)
            {
                return;
            }
            long t0 = context.Context.GetData<long>(this.start);
            long t1 = context.Context.GetData<long>(this.end);
            this.Elapsed = (float)((t1 - t0) * 1000.0 / data.Frequency);
        }

        public void Dispose()
        {
            this.disjoint.Dispose();
            this.start.Dispose();
            this.end.Dispose();
        }
    }
}
