namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// A track whose keyframe handles can be recomputed from their neighbours.
    /// </summary>
    public interface ISmoothable
    {
        void Smooth(Keyframe keyFrame, float scale);
    }
}
