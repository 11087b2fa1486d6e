namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// The settings handed to a RenderItem's action along with its target.
    /// </summary>
    public class RenderSettings
    {
    }
}
