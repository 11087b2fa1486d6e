namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Marks a track of BezierKeyframe values (handles of the value type, no handle time).
    /// </summary>
    public interface IBezierTrack
    {
    }
}
