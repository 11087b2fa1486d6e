namespace SeldaVik.Core
{
    /// <summary>
    /// Event data that carries a single value and the object that caused the change (the command source).
    /// </summary>
    public class SourcedEventArgs<T> : GenericEventArgs<T>
    {
        private readonly object source;

        public object Source { get { return source; } }

        public SourcedEventArgs(object source, T data) : base(data)
        {
            this.source = source;
        }
    }
}
