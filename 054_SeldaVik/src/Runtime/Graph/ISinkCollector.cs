namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Marks a sink pin instance that takes many sources at once; the model pin reads it as a
    /// multi-sink.
    /// </summary>
    public interface ISinkCollector
    {
    }
}
