using System;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Track of plain keyframes; each key's Interpolation and EaseMode shape the way to the next.
    /// </summary>
    public class Track<TValue> : TrackBase<Keyframe<TValue>>
    {
        public Track(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name) : base(groupId, trackId, pname, name)
        {
        }

        public override Type DataType
        {
            get { return typeof(TValue); }
        }

        public Keyframe<TValue> AddKeyFrame(float time, TValue value)
        {
            var keyframe = new Keyframe<TValue>(time, value);
            AddKeyFrames(keyframe);
            return keyframe;
        }
    }
}
