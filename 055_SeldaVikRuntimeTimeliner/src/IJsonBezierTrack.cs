namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Marks the saved form of a Bezier track.
    /// </summary>
    public interface IJsonBezierTrack
    {
    }
}
