using System;
using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Common.DataChannels
{
    /// <summary>
    /// Finds data channels by key; the contour channel is always there.
    /// </summary>
    public class DataChannelManager
    {
        /// <summary>
        /// The contour points of the tracked shape.
        /// </summary>
        public static DataChannel<Vector2> contour = new DataChannel<Vector2>();

        private Dictionary<string, object> channels = new Dictionary<string, object>();

        public event EventHandler ChannelRegistered;

        /// <summary>
        /// Adds (or replaces) the channel under the key and tells the listeners.
        /// </summary>
        public DataChannel<T> RegisterChannel<T>(string key)
        {
            var channel = new DataChannel<T>();
            this.channels[key] = channel;
            if (this.ChannelRegistered != null)
            {
                this.ChannelRegistered(this, new EventArgs());
            }
            return channel;
        }

        /// <summary>
        /// Returns null when no channel of that key holds values of type T.
        /// </summary>
        public DataChannel<T> FindChannel<T>(string key)
        {
            object channel;
            if (key != null && this.channels.TryGetValue(key, out channel))
            {
                return channel as DataChannel<T>;
            }
            return null;
        }
    }
}
