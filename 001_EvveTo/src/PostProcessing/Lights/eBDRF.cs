namespace EvveTo.PostProcessing.Lights
{
    /// <summary>
    /// The lighting model of the deferred lights; a value's name is the name of the class instance
    /// the light effects bind to their "brdf" interface.
    /// </summary>
    public enum eBDRF
    {
        phong
    }
}
