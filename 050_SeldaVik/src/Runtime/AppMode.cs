namespace SeldaVik.Runtime
{
    /// <summary>
    /// As Frkt loading takes a considerable amount load/preloading steps this information 
    /// can be utilized for different operations. 
    /// Standalone is the default value for a new Frkt instance. 
    /// For other cases, AppMode can be set after instanciating Frkt.
    /// </summary>
    public enum AppMode
    {
        Standalone,
        Server,
        Client,
        Collaborator,
        Embedded
    }
}
