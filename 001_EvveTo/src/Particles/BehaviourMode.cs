namespace EvveTo.Particles
{
    /// <summary>
    /// The stage of the frame a behaviour runs in.
    /// </summary>
    public enum BehaviourMode
    {
        PostEmit,
        ForceAccumulator,
        PreIntegrate,
        PostIntegrate
    }
}
