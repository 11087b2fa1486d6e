/*
 * Wraps a stream-output statistics query, which reports the primitives written to stream-output
 * buffers and the storage they would need. It has no Begin or End methods, so callers bracket it
 * through the implicit Query conversion.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class StreamOutputStatisticsQuery : IDisposable
{
    private SharpDX.Direct3D11.Query? query;

    public StreamOutputStatisticsQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var desc = new QueryDescription
        {
            Flags = QueryFlags.None,
            Type = QueryType.StreamOutputStatistics
        };

        query = new SharpDX.Direct3D11.Query(device, desc);
    }
    /// <summary>
    /// Polls without blocking and returns false with a default struct while the GPU result is
    /// pending.
    /// </summary>
    public bool TryGetData(DeviceContext deviceContext, out StreamOutputStatistics queryResult)
    {
        if (deviceContext.IsDataAvailable(query))
        {
            queryResult = deviceContext.GetData<StreamOutputStatistics>(query);
            return true;
        }
        else
        {
            queryResult = new();
            return false;
        }
    }
    public void Dispose()
    {
        if (query is not null)
        {
            query.Dispose();
            query = null;
        }
    }
    public static implicit operator Query(StreamOutputStatisticsQuery occlusionQuery) => occlusionQuery.query!;
}
