/*
 * Wraps an occlusion query that counts the samples passing the depth and stencil tests for draws
 * issued between Begin and End. It then reads the 64-bit count once the GPU has it.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class OcclusionQuery : IDisposable
{
    private SharpDX.Direct3D11.Query? query;

    public OcclusionQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        var desc = new QueryDescription
        {
            Flags = QueryFlags.None,
            Type = QueryType.Occlusion
        };

        query = new SharpDX.Direct3D11.Query(device, desc);
    }
    /// <summary>
    /// A result that is not ready also yields 0, so only the return value tells it apart from zero
    /// visible samples.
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
    public void Begin(DeviceContext deviceContext)
    {
        deviceContext.Begin(query);
    }
    public void End(DeviceContext deviceContext)
    {
        deviceContext.End(query);
    }
    /// <summary>
    /// Nulls the field, so a second Dispose does nothing.
    /// </summary>
    public void Dispose()
    {
        if (query is not null)
        {
            query.Dispose();
            query = null;
        }
    }
    public static implicit operator Query(OcclusionQuery occlusionQuery) => occlusionQuery.query!;
}
