/*
 * Joins several child tracks (channels) under one object that is both a track group and a track,
 * so they can be shown and handled as one item. The constructor subscribes to each channel's
 * keyframe events and raises them again with the composite as sender, so listeners can watch the
 * composite alone. Reads fan out to the channels: RawKeyFrames merges every channel's keyframes
 * into one list sorted by time, and MarkUpdate and Invalidate forward to each channel. Group id,
 * track id and name come from delegates called on every read, not from stored values.
 */
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Animation;
using SeldaVik.Runtime.Timeliner.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Timeliner
{
    public class CompositeTrack : ITrackGroup, ITrack
    {
        private Type dataType;
        private Func<Guid> groupIdFunc;
        private Func<Guid> trackIdFunc;
        private Func<string> getNameFunc;
        private string parameterName;
        private IReadOnlyList<ITrack> channels;

        /// <summary>
        /// Backing field for IsCollapsed; only the property setter changes it, so CollapsedChanged
        /// stays in step with it.
        /// </summary>
        bool isCollapsed;

        public event EventHandler<Keyframe> KeyFrameAdded;
        public event EventHandler<Keyframe> KeyFrameRemoved;
        public event EventHandler KeyFramesChanged;
        public event EventHandler CollapsedChanged;

        public IReadOnlyList<ITrack> Tracks
        {
            get
            {
                return channels;
            }
        }

        /// <summary>
        /// A new TrackDetails is built on every read, so a setting or event subscription made on
        /// one instance is not seen through a later read.
        /// </summary>
        public TrackDetails Details => new TrackDetails();

        public CompositeTrack(Type dataType, Func<Guid> groupIdFunc, Func<Guid> trackIdFunc,
            Func<string> getNameFunc, string parameterName, IReadOnlyList<ITrack> channels)
        {
            this.groupIdFunc = groupIdFunc;
            this.trackIdFunc = trackIdFunc;
            this.dataType = dataType;
            this.channels = channels;
            this.getNameFunc = getNameFunc;
            this.parameterName = parameterName;
            // The keyframe argument from the channel is dropped: KeyFrameAdded and KeyFrameRemoved
            // are raised again with a null keyframe, so handlers of the composite must not read e.
            for (int i = 0; i < channels.Count; i++)
            {
                this.channels[i].KeyFrameAdded += (s, e) => RaiseKeyFrameAdded();
                this.channels[i].KeyFrameRemoved += (s, e) => RaiseKeyFrameRemoved();
                this.channels[i].KeyFramesChanged += (s, e) => RaiseKeyFrameChanged();
            }
        }

        /// <summary>
        /// Option debug / edit name
        /// </summary>
        public string Name
        {
            get { return getNameFunc(); }
            // The setter swaps the delegate for a constant, so later changes in the original name
            // source are no longer followed until ResetName installs a new delegate.
            set { getNameFunc = () => value; }
        }

        public bool IsCollapsed
        {
            get
            {
                return isCollapsed;
            }
            set
            {
                // CollapsedChanged fires only on a real change; setting the same value again
                // raises nothing.
                if (isCollapsed != value)
                {
                    isCollapsed = value;
                    if (CollapsedChanged != null)
                    {
                        CollapsedChanged(this, new EventArgs());
                    }
                }
            }
        }

        public Type DataType => dataType;

        public IReadOnlyList<Keyframe> RawKeyFrames
        {
            get
            {
                // A new list is built on every read, so sorting or editing it never touches the
                // channels' own keyframe lists.
                var list = new List<Keyframe>();
                for (int i = 0; i < channels.Count; i++)
                {
                    list.AddRange(channels[i].RawKeyFrames);
                }
                list.Sort((k1, k2) => k1.Time < k2.Time ? -1 : 1);
                return list;
            }
        }

        /// <summary>
        /// Always an empty array; range grouping is not exposed for the composite.
        /// </summary>
        public IReadOnlyList<KeyframeGroup> Ranges => new KeyframeGroup[0];

        /// <summary>
        /// Calls the delegate on each read, so the id follows whatever the delegate currently
        /// returns.
        /// </summary>
        public Guid TrackId => trackIdFunc();

        public Guid GroupId => groupIdFunc();

        public string ParameterName => parameterName;

        /// <summary>
        /// Always reports false and ignores assignment, so the composite never shows a details area
        /// of its own.
        /// </summary>
        public bool ShowDetails
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        /// <summary>
        /// Plain stored values; unlike MarkUpdate and Invalidate they are not forwarded to the
        /// channels.
        /// </summary>
        public int DetailsHeight { get; set; }
        public bool Looped { get; set; }
        public Vector2 DetailsRange { get; set; }

        public void MarkUpdate()
        {
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].MarkUpdate();
            }
        }

        public void Invalidate()
        {
            for (int i = 0; i < channels.Count; i++)
            {
                channels[i].Invalidate();
            }
        }

        public void RemoveKeyFrame(Keyframe keyframe)
        {

        }

        public void AddKeyFrames(params Keyframe[] keyframes)
        {

        }

        public void AddRange(KeyframeGroup range)
        {

        }

        public void RemoveRange(KeyframeGroup range)
        {

        }

        /// <summary>
        /// Replaces the name source, including any constant installed by the Name setter.
        /// </summary>
        public void ResetName(Func<string> name)
        {
            this.getNameFunc = name;
        }

        private void RaiseKeyFrameAdded()
        {
            if (KeyFrameAdded != null) KeyFrameAdded(this, null);
        }

        private void RaiseKeyFrameRemoved()
        {
            if (KeyFrameRemoved != null) KeyFrameRemoved(this, null);
        }

        private void RaiseKeyFrameChanged()
        {
            // Unlike the added and removed events, this one passes EventArgs.Empty rather than
            // null.
            if (KeyFramesChanged != null) KeyFramesChanged(this, EventArgs.Empty);
        }

    }
}
