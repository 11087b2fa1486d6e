namespace SeldaVik.Core.DX11.Rendering
{
	using FeralTic.DX11;
	using SharpDX.Direct3D11;

	/// <summary>
	/// Measures the GPU time of the commands issued between Begin and End with timestamp queries,
	/// and reports it in milliseconds to an IUIProfiler.
	/// </summary>
	public class DxProfiler
	{
		private readonly Query disjoint;
		private readonly Query start;
		private readonly Query end;

		public DxProfiler(RenderDevice device)
		{
			disjoint = new Query(device.Device, new QueryDescription() { Type = QueryType.TimestampDisjoint });
			start = new Query(device.Device, new QueryDescription() { Type = QueryType.Timestamp });
			end = new Query(device.Device, new QueryDescription() { Type = QueryType.Timestamp });
		}

		public void Begin(RenderContext context)
		{
			context.Context.Begin(disjoint);
			context.Context.End(start);
		}

		public void End(RenderContext context)
		{
			context.Context.End(end);
			context.Context.End(disjoint);
		}

		/// <summary>
		/// Waits for the queries; a disjoint interval (the GPU clock changed) reports nothing.
		/// </summary>
		public void Report(RenderContext context, string name, IUIProfiler profiler)
		{
			while (!context.Context.IsDataAvailable(disjoint))
			{
			}

			var clock = context.Context.GetData<QueryDataTimestampDisjoint>(disjoint);
			if (clock.Disjoint)
			{
				return;
			}

			long begin = context.Context.GetData<long>(start);
			long finish = context.Context.GetData<long>(end);
			profiler.Report(name, (finish - begin) * 1000.0 / clock.Frequency);
		}
	}
}
