namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Marks a track of TemporalBezierKeyframe values, whose handles carry their own time.
    /// </summary>
    public interface ITemporalBezierTrack
    {
    }
}
