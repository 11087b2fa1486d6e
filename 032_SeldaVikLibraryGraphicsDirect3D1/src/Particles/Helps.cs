namespace SeldaVik.Library.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Help texts of the particle buffer nodes, shown with their metadata.
    /// </summary>
    public static class Helps
    {
        public const string linkedList = "Builds a linked list buffer of the particle positions, one list per grid cell.";
        public const string oceanSimulation = "Simulates an ocean surface with an FFT spectrum and writes its displacement to a texture.";
        public const string simpleWaterSimulation = "Simulates a water surface on a height field texture, with an emitter texture as input.";
    }
}
