namespace SeldaVik.SpreadFlow.Direct3D11
{
    /// <summary>
    /// The command processor a frame's render settings carry.
    /// </summary>
    public class CommandProcessor
    {
    }
}
