using System.Collections.Generic;
using SharpDX;

namespace SeldaVik.Core
{
    /// <summary>
    /// Holds the latest value of each named duration track (bang, switch, flag, curve, colour),
    /// shared by the DurationServer root node and the Duration automaton nodes, which read a
    /// track by its name every evaluation. A track that holds no value, or a value of another
    /// kind, reads as the kind's default (false, null, 0, transparent black).
    /// </summary>
    public class DurationServer
    {
        private readonly Dictionary<string, object> tracks = new Dictionary<string, object>();

        /// <summary>
        /// Stores the current value of a track; the next read of that track returns it.
        /// </summary>
        public void SetData(string trackid, object value)
        {
            lock (tracks)
            {
                tracks[trackid] = value;
            }
        }

        public bool GetBangData(string trackid)
        {
            return Get<bool>(trackid);
        }

        public bool GetSwitchData(string trackid)
        {
            return Get<bool>(trackid);
        }

        public string GetFlagData(string trackid)
        {
            return Get<string>(trackid);
        }

        public float GetCurveData(string trackid)
        {
            return Get<float>(trackid);
        }

        public Color4 GetColorData(string trackid)
        {
            return Get<Color4>(trackid);
        }

        private T Get<T>(string trackid)
        {
            object value;
            lock (tracks)
            {
                if (trackid != null && tracks.TryGetValue(trackid, out value) && value is T)
                {
                    return (T)value;
                }
            }
            return default(T);
        }
    }
}
