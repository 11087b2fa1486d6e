/*
 * Wraps a timestamp query that records the GPU counter when ended. The raw tick value can be
 * turned into time only with the frequency from an enclosing disjoint query.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class TimestampQuery : IDisposable
{
    private SharpDX.Direct3D11.Query? query;

    public TimestampQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var desc = new QueryDescription
        {
            Flags = QueryFlags.None,
            Type = QueryType.Timestamp
        };

        query = new SharpDX.Direct3D11.Query(device, desc);
    }
    /// <summary>
    /// Returns false and 0 while the value is pending, so 0 alone does not mean a timestamp of
    /// zero.
    /// </summary>
    public bool TryGetData(DeviceContext deviceContext, out long queryResult)
    {
        if (deviceContext.IsDataAvailable(query))
        {
            queryResult = deviceContext.GetData<long>(query);
            return true;
        }
        else
        {
            queryResult = 0;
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
    /// Pass the result to DeviceContext.End only, since timestamps have no Begin.
    /// </summary>
    public static implicit operator Query(TimestampQuery query) => query.query!;
}
