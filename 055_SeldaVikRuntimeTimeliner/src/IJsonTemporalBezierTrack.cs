namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Marks the saved form of a temporal Bezier track.
    /// </summary>
    public interface IJsonTemporalBezierTrack
    {
    }
}
