using System;

namespace SeldaVik.Common.DataChannels
{
    /// <summary>
    /// A named stream of values (such as contour points) that a source fills and nodes read;
    /// setting Data raises DataChanged.
    /// </summary>
    public class DataChannel<T>
    {
        private T[] data = new T[0];

        public event EventHandler DataChanged;

        public T[] Data
        {
            get { return this.data; }
            set
            {
                this.data = value;
                if (this.DataChanged != null)
                {
                    this.DataChanged(this, new EventArgs());
                }
            }
        }
    }
}
