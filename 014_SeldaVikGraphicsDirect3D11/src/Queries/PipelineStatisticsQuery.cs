/*
 * Wraps a pipeline-statistics query: the GPU counts vertices, primitives and shader invocations
 * for draws between Begin and End. TryGetData reads the totals without blocking once they are
 * available.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class PipelineStatisticsQuery : IDisposable
{
    private SharpDX.Direct3D11.Query? query;

    public PipelineStatisticsQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var desc = new QueryDescription
        {
            Flags = QueryFlags.None,
            Type = QueryType.PipelineStatistics
        };

        query = new SharpDX.Direct3D11.Query(device, desc);
    }
    /// <summary>
    /// When the data is not ready, it returns false and a zeroed struct, so the counts mean
    /// something only on a true result.
    /// </summary>
    public bool TryGetData(DeviceContext deviceContext, out QueryDataPipelineStatistics queryResult)
    {
        if (deviceContext.IsDataAvailable(query))
        {
            queryResult = deviceContext.GetData<QueryDataPipelineStatistics>(query);
            return true;
        }
        else
        {
            queryResult = new();
            return false;
        }
    }
    public void Begin(DeviceContext deviceContext)
    {
        deviceContext.Begin(query);
    }
    public void End(DeviceContext deviceContext)
    {
        deviceContext.End(query);
    }
    public void Dispose()
    {
        if (query is not null)
        {
            query.Dispose();
            query = null;
        }
    }
    /// <summary>
    /// Exposes the underlying query so it can be passed straight to DeviceContext methods.
    /// </summary>
    public static implicit operator Query(PipelineStatisticsQuery occlusionQuery) => occlusionQuery.query!;
}
