namespace SeldaVik.Core.Inputs
{
    /// <summary>
    /// The space mouse device handed to the SpaceMouse root node. The program reads no axis or
    /// button from it, so it holds nothing.
    /// </summary>
    public class SpaceMouse
    {
    }
}
