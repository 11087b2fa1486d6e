/*
 * Holds timeline tracks, keyframes, ranges and groups in a plain shape for JSON, and copies them
 * back into runtime tracks. Each track class's Fill receives a runtime track that already exists
 * and casts it to the matching concrete type. It then builds runtime keyframes from the stored
 * ones, adds a keyframe group for each stored time range that contains keyframes, and links
 * parents by array index. Last, it adds every keyframe to the track. Null Ranges or KeyFrames
 * arrays are replaced with empty ones first, so a track stored without them adds no keyframes.
 */
using System;
using SeldaVik.Runtime.Timeliner;
using System.Collections.Generic;
using System.Linq;


namespace SeldaVik.Core.Engine.Persister
{
    /// <summary>
    /// Time and Value are common to every keyframe kind. HasParent and ParentIndex let a keyframe
    /// point at another keyframe of the same track.
    /// </summary>
    public class JsonKeyFrameBase<TData>
    {
        public float Time;
        public TData Value;

        public bool HasParent;
        /// <summary>
        /// ParentIndex is a position in the owning track's KeyFrames array, not an id, and Fill
        /// reads it only when HasParent is true. A value outside that array makes Fill throw
        /// IndexOutOfRangeException.
        /// </summary>
        public Int32 ParentIndex;

        public JsonKeyFrameBase()
        {

        }
    }

    public class JsonKeyFrame<TData> : JsonKeyFrameBase<TData>
    {
        public KeyframeInterpolation Interpolation { get; set; }
        public KeyFrameEaseMode EaseMode { get; set; }

        public JsonKeyFrame() : base ()
        {

        }
    }

    public class JsonBezierKeyFrame<TData> : JsonKeyFrameBase<TData>
    {
        public TData LeftHandle;
        public TData RightHandle;

        public JsonBezierKeyFrame() : base ()
        {

        }
    }

    
    /// <summary>
    /// Unlike JsonBezierKeyFrame, each handle here has its own time as well as a value, and Fill
    /// pairs them into a BezierKnot.
    /// </summary>
    public class JsonTemporalBezierKeyFrame<TData> : JsonKeyFrameBase<TData>
    {
        public float LeftTime;
        public TData LeftHandle;

        public float RightTime;
        public TData RightHandle;

        public JsonTemporalBezierKeyFrame() : base()
        {

        }
    }

    /// <summary>
    /// Fill must be given a runtime track of the concrete type that the subclass casts to. Any
    /// other track makes the cast throw InvalidCastException.
    /// </summary>
    public abstract class JsonTrackBase
    {

        public Guid PatchId { get; set; }
        public Guid NodeId { get; set; }
        public string Name { get; set; }
        public string ParameterName { get; set; }
        public bool ShowDetails { get; set; }
        public int DetailsHeight { get; set; }
        public bool Looped { get; set; }

        /// <summary>
        /// Each range picks the keyframes whose Time lies between StartTime and EndTime, with both
        /// ends included.
        /// </summary>
        public JsonTrackRange[] Ranges { get; set; }

        protected JsonTrackBase()
        {

        }

        public abstract void Fill(ITrack track);
    }

    public class JsonTrackRange
    {
        public float StartTime { get; set; }
        public float EndTime { get; set; }

        public JsonTrackRange()
        {

        }
    }

    public class JsonTrack<TData> : JsonTrackBase
    {

        public JsonKeyFrame<TData>[] KeyFrames { get; set; }

        public JsonTrack() : base ()
        {

        }

        public override void Fill(ITrack track)
        {
            // These null checks overwrite this object's own properties, so later reads of Ranges
            // or KeyFrames see empty arrays instead of null.
            if (this.Ranges == null)
            {
                this.Ranges = new JsonTrackRange[0];
            }

            if (this.KeyFrames == null)
            {
                this.KeyFrames = new JsonKeyFrame<TData>[0];
            }

            var riTrack = (Track<TData>)track;

            var keyFrames = new Keyframe<TData>[this.KeyFrames.Length];
            for (int i = 0; i < this.KeyFrames.Length; i++)
            {
                var jsonKf = this.KeyFrames[i];

                keyFrames[i] = new Keyframe<TData>(jsonKf.Time, jsonKf.Value);
                keyFrames[i].Interpolation = jsonKf.Interpolation;
                keyFrames[i].EaseMode = jsonKf.EaseMode;
            }

            // Example: a range from 1 to 3 over keyframes at times 0, 1, 2 and 5 gives a group
            // holding the keyframes at 1 and 2. A range that contains no keyframe adds no group.
            // Overlapping ranges can put one keyframe into more than one group.
            for (int r = 0; r < this.Ranges.Length; r++)
            {
                var range = this.Ranges[r];

                var rangeKfs = from testk in keyFrames
                               where testk.Time >= range.StartTime && testk.Time <= range.EndTime
                               select testk;

                var rangeGroup = new KeyframeGroup(rangeKfs);
                if (rangeGroup.Keyframes.Count() > 0)
                {
                    track.AddRange(rangeGroup);
                }
            }

            // Parents are linked only after every keyframe exists, so a keyframe can name one that
            // comes later in the array. For example, index 0 can take index 3 as its parent.
            // Indexes line up because keyFrames was built in the same order as this.KeyFrames.
            for (int i = 0; i < keyFrames.Length; i++)
            {
                if (this.KeyFrames[i].HasParent)
                {
                    var parentKfIndex = this.KeyFrames[i].ParentIndex;
                    keyFrames[i].Parent = keyFrames[parentKfIndex];

                }
            }

            // Keyframes go to the track after the range groups and parent links have been set on
            // them.
            riTrack.AddKeyFrames(keyFrames);
        }
    }

    public class JsonBezierTrack<TData> : JsonTrackBase, IJsonBezierTrack
        where TData : struct
    {
        public JsonBezierKeyFrame<TData>[] KeyFrames { get; set; }
        public float SmoothAmount { get; set; }

        public JsonBezierTrack() : base ()
        {

        }

        /// <summary>
        /// Follows the same steps as JsonTrack.Fill. It also copies SmoothAmount onto the track,
        /// and each keyframe's value-only handles are passed straight to the BezierKeyframe
        /// constructor.
        /// </summary>
        public override void Fill(ITrack track)
        {
            if (this.Ranges == null)
            {
                this.Ranges = new JsonTrackRange[0];
            }

            if (this.KeyFrames == null)
            {
                this.KeyFrames = new JsonBezierKeyFrame<TData>[0];
            }


            var riTrack = (BezierTrack<TData>)track;

            // SmoothAmount is set before any keyframes are added to the track.
            riTrack.SmoothAmount = this.SmoothAmount;

            var keyFrames = new BezierKeyframe<TData>[this.KeyFrames.Length];
            for (int i = 0; i < this.KeyFrames.Length; i++)
            {
                var jsonKf = this.KeyFrames[i];

                keyFrames[i] =  new BezierKeyframe<TData>(jsonKf.Time, jsonKf.Value, jsonKf.LeftHandle, jsonKf.RightHandle);
            }

            for (int r = 0; r < this.Ranges.Length; r++)
            {
                var range = this.Ranges[r];

                var rangeKfs = from testk in keyFrames
                               where testk.Time >= range.StartTime && testk.Time <= range.EndTime
                               select testk;

                var rangeGroup = new KeyframeGroup(rangeKfs);
                if (rangeGroup.Keyframes.Count() > 0)
                {
                    track.AddRange(rangeGroup);
                }
            }

            for (int i = 0; i < this.KeyFrames.Length; i++)
            {
                if (this.KeyFrames[i].HasParent)
                {
                    var parentKfIndex = this.KeyFrames[i].ParentIndex;
                    keyFrames[i].Parent = keyFrames[parentKfIndex];
                }
            }
            riTrack.AddKeyFrames(keyFrames);
        }
    }

    public class JsonTemporalBezierTrack<TData> : JsonTrackBase, IJsonTemporalBezierTrack
        where TData : struct
    {
        public JsonTemporalBezierKeyFrame<TData>[] KeyFrames { get; set; }
        public float SmoothAmount { get; set; }

        public JsonTemporalBezierTrack() : base()
        {

        }

        /// <summary>
        /// Follows the same steps as JsonTrack.Fill, with SmoothAmount copied across. Each stored
        /// time and value handle pair becomes a BezierKnot.
        /// </summary>
        public override void Fill(ITrack track)
        {
            if (this.Ranges == null)
            {
                this.Ranges = new JsonTrackRange[0];
            }

            if (this.KeyFrames == null)
            {
                this.KeyFrames = new JsonTemporalBezierKeyFrame<TData>[0];
            }


            var riTrack = (TemporalBezierTrack<TData>)track;

            riTrack.SmoothAmount = this.SmoothAmount;

            var keyFrames = new TemporalBezierKeyframe<TData>[this.KeyFrames.Length];
            for (int i = 0; i < this.KeyFrames.Length; i++)
            {
                var jsonKf = this.KeyFrames[i];

                // The left knot takes LeftTime and LeftHandle, and the right knot takes RightTime
                // and RightHandle. Swapping them would mirror the curve's tangents.
                keyFrames[i] = new TemporalBezierKeyframe<TData>(
                        jsonKf.Time,
                        jsonKf.Value,
                        new BezierKnot<TData>(jsonKf.LeftTime, jsonKf.LeftHandle),
                        new BezierKnot<TData>(jsonKf.RightTime, jsonKf.RightHandle)
                    );
            }

            for (int r = 0; r < this.Ranges.Length; r++)
            {
                var range = this.Ranges[r];

                var rangeKfs = from testk in keyFrames
                               where testk.Time >= range.StartTime && testk.Time <= range.EndTime
                               select testk;

                var rangeGroup = new KeyframeGroup(rangeKfs);
                if (rangeGroup.Keyframes.Count() > 0)
                {
                    track.AddRange(rangeGroup);
                }
            }

            for (int i = 0; i < this.KeyFrames.Length; i++)
            {
                if (this.KeyFrames[i].HasParent)
                {
                    var parentKfIndex = this.KeyFrames[i].ParentIndex;
                    keyFrames[i].Parent = keyFrames[parentKfIndex];
                }
            }

            riTrack.AddKeyFrames(keyFrames);
        }
    }



    /// <summary>
    /// Id identifies the group, and IsCollapsed keeps whether the group was shown folded.
    /// </summary>
    public class JsonGroup
    {
        public Guid Id;
        public string Name;
        public bool IsCollapsed;
    }

    /// <summary>
    /// The root object of a saved timeline. Tracks is typed as the abstract base, so any of the
    /// three track kinds can sit in one array.
    /// </summary>
    public class JsonTimeline
    {
        public JsonTrackBase[] Tracks { get; set; }
        public JsonGroup[] Groups { get; set; }
        public float[] Rulers { get; set; }
        public float MaxTime { get; set; }
    }
}
