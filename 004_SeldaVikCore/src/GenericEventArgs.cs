namespace SeldaVik.Core
{
    using System;

    /// <summary>
    /// Event data that carries a single value.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        private readonly T data;

        public T Data { get { return data; } }

        public GenericEventArgs(T data)
        {
            this.data = data;
        }
    }
}
