namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// One place that node listers read node definitions from, such as an assembly.
    /// </summary>
    public sealed class NodeListerSource
    {
        private readonly object source;

        private NodeListerSource(object source)
        {
            this.source = source;
        }

        public static NodeListerSource Object(object source)
        {
            return new NodeListerSource(source);
        }

        /// <summary>
        /// True, with the source, when the source is a T.
        /// </summary>
        public bool TryGetObject<T>(out T value)
        {
            if (source is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
