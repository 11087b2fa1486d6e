namespace SeldaVik.Core.States
{
    /// <summary>
    /// The spectrum of one audio frame, one magnitude per frequency bin, handed from node to node
    /// and written into a texture by FFTResource.
    /// </summary>
    public class FFTState
    {
        public float[] Data { get; set; }
    }
}
