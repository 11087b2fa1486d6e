/*
 * Measures GPU time by nesting two timestamp queries inside a disjoint query. Begin opens the
 * disjoint query and stamps the start, and End stamps the end and closes it. TryGetData turns the
 * tick difference into time using the disjoint frequency, so calls go Begin, End, then TryGetData.
 */
using System;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.Queries;

public class SingleTimeRangeQuery : IDisposable
{
    private DisjointQuery? disjoint;
    private TimestampQuery? start;
    private TimestampQuery? end;

    public SingleTimeRangeQuery(Device device)
    {
        if (device is null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        start = new TimestampQuery(device);
        end = new TimestampQuery(device);
        disjoint = new DisjointQuery(device);
    }
    /// <summary>
    /// Timestamp queries are issued with End only, and the start stamp must fall inside the open
    /// disjoint range.
    /// </summary>
    public void Begin(DeviceContext deviceContext)
    {
        deviceContext.Begin(disjoint!);
        deviceContext.End(start!);
    }
    /// <summary>
    /// The end stamp is taken before the disjoint query closes, so both stamps lie within it.
    /// </summary>
    public void End(DeviceContext deviceContext)
    {
        deviceContext.End(end!);
        deviceContext.End(disjoint!);
    }
    public bool TryGetData(DeviceContext deviceContext, out TimeSpan elapsed)
    {
        QueryDataTimestampDisjoint data = new();
        elapsed = TimeSpan.Zero;
        bool result = false;

        // Spins until the disjoint result arrives, so this call holds the CPU until the GPU
        // reaches that point.
        while (!result)
        {
            result = disjoint!.TryGetData(deviceContext, out data);
        }

        // A disjoint range means the counter frequency was not reliable, so the stamps are not
        // converted.
        if (!data.Disjoint)
        {
            if (start!.TryGetData(deviceContext, out long startQueryResult) && end!.TryGetData(deviceContext, out long endQueryResult))
            {
                long elapsedTicks = endQueryResult - startQueryResult;
                // Converts counter ticks to 100 ns TimeSpan ticks. Example: at a frequency of
                // 1,000,000,000 the scale is 1/100, so 250,000 counter ticks become 2,500 TimeSpan
                // ticks, which is 0.25 ms.
                elapsed = TimeSpan.FromTicks((long)(elapsedTicks * 10000000.0 / data.Frequency));
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    /// <summary>
    /// Unlike the other overload, this one does not wait: it returns false if the disjoint result
    /// is pending, and it reports each stamp in milliseconds on the GPU counter's own time line.
    /// </summary>
    public bool TryGetData(DeviceContext deviceContext, out double startTime, out double endTime)
    {
        startTime = 0.0;
        endTime = 0.0;
        if (disjoint!.TryGetData(deviceContext, out QueryDataTimestampDisjoint data))
        {
            if (!data.Disjoint)
            {
                if (start!.TryGetData(deviceContext, out long startQueryResult) && end!.TryGetData(deviceContext, out long endQueryResult))
                {
                    // Example: at a frequency of 1,000,000,000, a stamp of 5,000,000 ticks becomes
                    // 50,000 TimeSpan ticks, which is 5 ms.
                    startTime = TimeSpan.FromTicks((long)(startQueryResult * 10000000.0 / data.Frequency)).TotalMilliseconds;
                    endTime = TimeSpan.FromTicks((long)(endQueryResult * 10000000.0 / data.Frequency)).TotalMilliseconds;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }
    public void Dispose()
    {
        if (start is not null)
        {
            start.Dispose();
            start = null;
        }
        if (end is not null)
        {
            end.Dispose();
            end = null;
        }
        if (disjoint is not null)
        {
            disjoint.Dispose();
            disjoint = null;
        }
    }
}
