/*
 * Keeps a time-ordered list of typed keyframes for one track, plus groups of those keys, and
 * reports changes through events. Adding or removing keys sorts the list with Invalidate, which
 * then raises KeyFramesChanged through RaiseKeyFramesChanged. A key's own ValueChanged also leads
 * to KeyFramesChanged. While SuspendUpdate is in effect, the overridable OnKeyFramesChanged hook
 * and the event are both skipped. Group and track ids and the display name come from delegates, so
 * each read calls them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SharpDX;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    ///  A track contains a collection of keyframes
    /// </summary>
    public abstract class TrackBase<TKeyFrame>: ITrack where TKeyFrame:Keyframe
    {
        public abstract Type DataType { get; }
        public event EventHandler KeyFramesChanged;

        public event EventHandler<Keyframe> KeyFrameAdded;
        public event EventHandler<Keyframe> KeyFrameRemoved;
        /// <summary>
        /// Suspends the update.
        /// </summary>
        protected void SuspendUpdate()
        {
            // While this flag is set, RaiseKeyFramesChanged does nothing, and the skipped
            // notifications are not queued.
            this.isUpdateSuspended = true;
        }
        /// <summary>
        /// Resumes the update.
        /// </summary>
        protected void ResumeUpdate()
        {
            // Clearing the flag raises nothing by itself, so a caller must follow it with
            // MarkUpdate or Invalidate to publish the changes made while suspended.
            this.isUpdateSuspended = false;
        }

        /// <summary>
        /// Kept sorted by ascending Time by Invalidate, which the extension methods rely on to
        /// treat index 0 as the earliest key and the last index as the latest.
        /// </summary>
        private readonly List<TKeyFrame> keyframes = new List<TKeyFrame>();
        private readonly List<KeyframeGroup> ranges = new List<KeyframeGroup>();

        private readonly System.Func<Guid> groupId;
        private readonly System.Func<Guid> trackId;
        private System.Func<string> name;
        private readonly string pname;

        private bool isUpdateSuspended;

        public TrackBase(Func<Guid> groupId, Func<Guid> trackId, string pname, Func<string> name)
        {
            this.groupId = groupId;
            this.trackId = trackId;
            this.name = name;
            this.pname = pname;
            // The Details instance already exists here because property initializers run before
            // the constructor body, so this writes through to it.
            this.DetailsHeight = 75;
            this.DetailsRange = new Vector2(-1, 1);
        }

        public Vector2 DetailsRange { get; set; }
        public void ResetName(Func<string> name)
        {
            this.name = name;
        }
        public string ParameterName { get { return pname; } }
        
        protected void RaiseKeyFramesChanged()
        {
            // The OnKeyFramesChanged hook and the public event are gated together, so subclasses
            // see exactly the same notifications as subscribers.
            if (!isUpdateSuspended)
            {
                this.OnKeyFramesChanged();
                if (KeyFramesChanged != null)
                {
                    KeyFramesChanged(this, new EventArgs());
                }
            }
        }

        virtual protected void OnKeyFramesChanged()
        {
        }

        public IReadOnlyList<TKeyFrame> KeyFrames
        {
            get { return this.keyframes; }
        }

        public Guid TrackId
        {
            get { return this.trackId.Invoke(); }
        }

        public Guid GroupId
        {
            get { return this.groupId.Invoke(); }
        }

        public IReadOnlyList<KeyframeGroup> Ranges { get { return this.ranges; } }
        public void AddRange(KeyframeGroup range)
        {
            this.ranges.Add(range);
        }
        public void RemoveRange(KeyframeGroup range)
        {
            this.ranges.Remove(range);
        }

        /// <summary>
        /// This returns the same list as KeyFrames, seen through the base Keyframe type, so
        /// non-generic callers such as ITrack extensions can read it.
        /// </summary>
        public IReadOnlyList<Keyframe> RawKeyFrames
        {
            get { return this.keyframes; }
        }

        public string Name
        {
            get { return this.name.Invoke(); }
        }

        public bool Looped { get; set; }

        /// <summary> 
        /// if true, this track shows a details section 
        /// </summary>
        public bool ShowDetails { get => Details.ShowDetails; set => Details.ShowDetails = value; }

        /// <summary> 
        /// defines the height the details section of this track gets, if it is visible.
        /// </summary>
        public int DetailsHeight { get => Details.DetailsHeight; set => Details.DetailsHeight = value; }

        /// <summary>
        /// Holds ShowDetails and DetailsHeight.
        /// </summary>
        public TrackDetails Details { get; } = new TrackDetails();

        public void AddKeyFrames(params Keyframe[] feyFramestoAdd)
        {
            foreach (var kf in feyFramestoAdd)
            {
                // check if assignable
                if (kf is TKeyFrame)
                {
                    this.keyframes.Add((TKeyFrame)kf);

                    // subscribe to changes of the keyframe values
                    kf.ValueChanged += KeyFrame_ValueChanged;

                    // KeyFrameAdded fires per key before the final sort, so handlers may see the
                    // list still unsorted.
                    if (KeyFrameAdded != null)
                    {
                        KeyFrameAdded(this, kf);
                    }
                }
            }
            // The sort and the change event run once for the whole batch, not once per key.
            Invalidate();
        }


        /// <summary>
        /// Marks that the track has changed.
        /// </summary>
        public void MarkUpdate()
        {
            this.RaiseKeyFramesChanged();
        }

        public void Invalidate()   // sort, add / remove 
        {
            // Sorts ascending by Time; for example, keys at 2, 0 and 1 end up in the order 0, 1
            // and 2.
            this.keyframes.Sort((k1, k2) => k1.Time < k2.Time ? -1 : 1);
            this.RaiseKeyFramesChanged();
        }

        private void KeyFrame_ValueChanged(object sender, EventArgs e)
        {
            this.RaiseKeyFramesChanged();
        }

        /// <summary>
        /// Clears the keyframes.
        /// </summary>
        public void Clear()
        {
            this.ranges.Clear();
            this.keyframes.Clear();
            
            // Raises one KeyFramesChanged for the whole clear; KeyFrameRemoved is not raised for
            // each cleared key.
            this.Invalidate();
        }
        /// <summary>
        /// Removes the keyframe.
        /// </summary>
        /// <param name="keyframe">The keyframe.</param>
        public void RemoveKeyFrame(Keyframe keyframe)
        {
            var kf = this.keyframes.Where(k => k == keyframe).FirstOrDefault();
            if (kf != null)
            {
                this.keyframes.Remove(kf);

                // Only the first group holding the key is updated.
                var range = this.ranges.Where(r => r.Keyframes.Contains(keyframe)).FirstOrDefault();
                if (range != null)
                {
                    range.Remove(keyframe);
                    // A group left with one or no keys is dropped; for example, a group of two
                    // loses one key and is removed.
                    if (range.Keyframes.Count() <= 1)
                    {
                        this.ranges.Remove(range);
                    }
                }

                if (KeyFrameRemoved != null)
                {
                    KeyFrameRemoved(this, kf);
                }

                // Raised after KeyFrameRemoved, so change subscribers see the list without the
                // key.
                this.Invalidate();
            }
        }
    }
}
