namespace SeldaVik.Core.Windows
{
    /// <summary>
    /// One finger on a touch surface: its id (kept while the finger is down) and its position,
    /// normalized to the window (-1 to 1, y up).
    /// </summary>
    public class Touch
    {
        public Touch(int id, float normalizedX, float normalizedY)
        {
            this.Id = id;
            this.NormalizedX = normalizedX;
            this.NormalizedY = normalizedY;
        }

        public int Id { get; }

        public float NormalizedX { get; }

        public float NormalizedY { get; }
    }
}
