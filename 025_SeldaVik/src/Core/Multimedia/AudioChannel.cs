namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// A playing stream of audio, by its BASS channel handle (0 for none).
    /// </summary>
    public class AudioChannel
    {
        public AudioChannel(int handle)
        {
            this.Handle = handle;
        }

        public int Handle { get; }
    }
}
