/*
 * Wraps a timestamp-disjoint query, whose result gives the GPU tick frequency and whether
 * timestamps taken while it ran are reliable.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class DisjointQuery : IDisposable
{
    private SharpDX.Direct3D11.Query? query;

    public DisjointQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var desc = new QueryDescription
        {
            Flags = QueryFlags.None,
            Type = QueryType.TimestampDisjoint
        };

        query = new SharpDX.Direct3D11.Query(device, desc);
    }
    /// <summary>
    /// Polls without blocking; until the GPU has the result, it returns false with a default
    /// struct.
    /// </summary>
    public bool TryGetData(DeviceContext deviceContext, out QueryDataTimestampDisjoint queryResult)
    {
        if (deviceContext.IsDataAvailable(query))
        {
            queryResult = deviceContext.GetData<QueryDataTimestampDisjoint>(query);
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
    /// <summary>
    /// This class has no Begin or End of its own, so this conversion lets a caller bracket it with
    /// DeviceContext.Begin and End, as SingleTimeRangeQuery does.
    /// </summary>
    public static implicit operator Query(DisjointQuery query) => query.query!;
}
