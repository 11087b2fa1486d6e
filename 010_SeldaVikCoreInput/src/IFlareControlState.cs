namespace SeldaVik.Core.Input
{
    /// <summary>
    /// A node state that carries a window or control the program draws into.
    /// </summary>
    public interface IFlareControlState
    {
        FlareControl AttachedControl { get; }
    }
}
