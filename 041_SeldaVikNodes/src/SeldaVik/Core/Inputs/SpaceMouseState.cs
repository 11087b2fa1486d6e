namespace SeldaVik.Core.Inputs
{
    /// <summary>
    /// The state the SpaceMouse root node publishes on its event source pin: the device it wraps.
    /// </summary>
    public class SpaceMouseState
    {
        public SpaceMouseState(SpaceMouse spacemouse)
        {
            this.SpaceMouse = spacemouse;
        }

        public SpaceMouse SpaceMouse { get; }
    }
}
