namespace SeldaVik.Nodes.RootPatch
{
    /// <summary>
    /// What the MainOutput node hands through its "control" event pin to the control nodes (such
    /// as the slider) placed in it.
    /// </summary>
    public interface IControlContainer
    {
    }
}
