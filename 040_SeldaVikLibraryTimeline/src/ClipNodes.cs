/*
 * Lookup and sampling nodes over two timelines: the clip manager's timeline and a separate linear
 * timeline. Groups are found by wrapped index, by name or by id, and tracks within a group by
 * wrapped index or name. Sampling goes group → track → typed evaluator → `GetValue` at a time in
 * seconds. `GetTrackEvaluator` is the shared step: it checks the track's data type, then tries the
 * clip manager and falls back to the linear timeline. A missing piece at any step yields a null or
 * default result with a false valid/found flag rather than an exception.
 */
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Timeliner.Attributes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SeldaVik.Library.Timeline
{
    [ServiceImporter]
    public class ClipNodes
    {
        private readonly ClipManagerBase clips;
        private readonly TimelineManagerBase linearTimeline;

        /// <summary>
        /// Scratch list shared across calls of `SampleClipGroup`. It is cleared at the start of
        /// each call, so its contents only last for one call.
        /// </summary>
        List<ITrack> tempTrackSearch = new List<ITrack>();

        /// <summary>
        /// Both managers are required; a null for either throws before any field is set.
        /// </summary>
        public ClipNodes(ClipManagerBase clips, TimelineManagerBase linearTimeline)
        {
            if (clips == null)
                throw new ArgumentNullException(nameof(clips));

            if (linearTimeline == null)
                throw new ArgumentNullException("lineartimeline");

            this.clips = clips;
            this.linearTimeline = linearTimeline;
        }

        /// <summary>
        /// An empty group list returns null. Any other index, including negative or too large, is
        /// mapped into range by `MathUtils.InfiniteModIndexer` before indexing.
        /// </summary>
        [Metadata("flt.library.base.groupbyindex", "GroupByIndex", "Clips", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public TrackGroup GetGroupByIndex(int index)
        {

            if (clips.Timeline.Groups.Count == 0)
                return null;

            var i = MathUtils.InfiniteModIndexer(index, clips.Timeline.Groups.Count);

            return clips.Timeline.Groups[i];
        }

        [Metadata("flt.library.base.groupbyname", "GroupByName", "Clips", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public TrackGroup GetGroupByName([Default("")] string name, out bool found)
        {
            var groups = clips.Timeline.Groups;

            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Name == name)
                {
                    found = true;
                    return groups[i];
                }
            }

            found = false;
            return null;
        }


        /// <summary>
        /// Same wrapped-index lookup as `GetGroupByIndex`, but against the linear timeline's groups
        /// instead of the clip timeline.
        /// </summary>
        [Metadata("flt.library.base.timeline.groupbyindex", "GroupByIndex", "Timeline", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public TrackGroup GetTimelineGroupByIndex(int index)
        {

            if (linearTimeline.Timeline.Groups.Count == 0)
                return null;

            var i = MathUtils.InfiniteModIndexer(index, linearTimeline.Timeline.Groups.Count);

            return linearTimeline.Timeline.Groups[i];
        }

        /// <summary>
        /// Name lookup on the linear timeline: first match wins, and a miss returns null with
        /// `found` false.
        /// </summary>
        [Metadata("flt.library.base.timeline.groupbyname", "GroupByName", "Timeline", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public TrackGroup GetTimelineGroupByName([Default("")] string name, out bool found)
        {
            var groups = linearTimeline.Timeline.Groups;

            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].Name == name)
                {
                    found = true;
                    return groups[i];
                }
            }

            found = false;
            return null;
        }


        /// <summary>
        /// A null group and a group with no tracks both return null. Otherwise the index is wrapped
        /// the same way as group indices.
        /// </summary>
        [Metadata("flt.library.base.trackbyindex", "GetTrackByIndex", "TrackGroup", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public ITrack GetTrackByIndex(TrackGroup group, int index)
        {
            if (group == null)
                return null;

            if (group.Tracks.Count == 0)
                return null;

            var i = MathUtils.InfiniteModIndexer(index, group.Tracks.Count);

            return group.Tracks[i];
        }

        /// <summary>
        /// `found` is assigned on every path, including a null or empty group. Duplicate names
        /// resolve to the first track.
        /// </summary>
        [Metadata("flt.library.base.trackbyname", "GetTrackByName", "TrackGroup", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public ITrack GetTrackByName(TrackGroup group, out bool found, string name = "")
        {
            if (group == null || group.Tracks.Count == 0)
            {
                found = false;
                return null;
            }
            var tracks = group.Tracks;

            for (int i = 0; i < tracks.Count; i++)
            {
                if (tracks[i].Name == name)
                {
                    found = true;
                    return tracks[i];
                }
            }

            found = false;
            return null;
        }

        /// <summary>
        /// The type check needs exact equality with `typeof(T)`, so a base or interface type does
        /// not match. The clip manager is asked first, and the linear timeline only when that
        /// returns null.
        /// </summary>
        [Metadata("flt.library.base.timeline.getevaluator", "GetEvaluator", "TrackGroup", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public ITrackEvaluator<T> GetTrackEvaluator<T>(ITrack track)
        {
            if (track == null)
                return null;
          
            if (track.DataType != typeof(T))
                return null;

            var clip = clips.GetEvaluator<T>(track);
            if (clip != null)
                return clip;

            return linearTimeline.GetEvaluator<T>(track);
        }


        /// <summary>
        /// The group comes only from the clip manager by id. The evaluator is requested from the
        /// clip manager directly, with no data-type check and no linear-timeline fallback.
        /// </summary>
        [Metadata("flt.library.base.timeline.getevaluatorfromgroup", "GetEvaluator", "TrackGroup", SubCategory = "", Author = "daldetro"), Slicewise(false), Operator(false)]
        public ITrackEvaluator<T> GetTrackEvaluatorFromGroup<T>([ClipGroup] Guid groupId, int trackIndex)
        {
            var group = clips.FindGroup(groupId);

            if (group != null)
            {
                var track = GetTrackByIndex(group, trackIndex);
                if (track != null)
                    return clips.GetEvaluator<T>(track);

            }
            return null;
        }

        /// <summary>
        /// `groupIndex` is resolved against the clip timeline only, though the evaluator lookup may
        /// still fall back to the linear timeline. The time is sampled as float seconds.
        /// </summary>
        [Metadata("flt.library.base.timeliner.sampleclipindex", "SampleClip", "Timeline", SubCategory = "Index", Author = "daldetro"), Slicewise(false), Operator(false)]
        public T SampleClip<T>(int groupIndex, int trackIndex, TimeSpan time, PlayMode playMode, out bool valid)
        {

            var group = GetGroupByIndex(groupIndex);

            if (group != null)
            {
                var track = GetTrackByIndex(group, trackIndex);
                if (track != null)
                {
                    var evaluator = GetTrackEvaluator<T>(track);

                    if (evaluator != null)
                    {
                        valid = true;
                        return evaluator.GetValue((float)time.TotalSeconds, playMode);

                    }
                }

            }

            valid = false;
            return default(T);
        }


        /// <summary>
        /// The clip id is looked up as a track id on the clip timeline. A missing track or a type
        /// mismatch gives `default(T)` with `valid` false.
        /// </summary>
        [Metadata("flt.library.base.timeliner.sampleclipid", "SampleClip", "Timeline", SubCategory = "Id", Author = "daldetro"), Operator(false), Slicewise(false)]
        public T SampleClipId<T>([Clip] Guid clipId, TimeSpan time, PlayMode playMode, out bool valid)
        {
            var track = clips.Timeline.FindTrackById(clipId);

            if (track != null)
            {
                var evaluator = GetTrackEvaluator<T>(track);

                if (evaluator != null)
                {
                    valid = true;
                    return evaluator.GetValue((float)time.TotalSeconds, playMode);
                }
            }

            valid = false;
            return default(T);
        }

        /// <summary>
        /// Collects every track of type `T` in the group with the given id and samples them into
        /// `output`. Tracks are reused in a round-robin; for example, with 2 matching tracks and 4
        /// times, slices use tracks 0, 1, 0, 1. The output size comes from
        /// `SpreadUtilities.SpreadMax` of the time count and track count.
        /// </summary>
        [Metadata("flt.library.base.timeliner.sampleclipgroup", "SampleClipGroup", "Timeline", SubCategory = "Id", Author = "daldetro"), Operator(false)]
        public void SampleClipGroup<T>([ClipGroup] Guid groupId, Spread<TimeSpan> time, PlayMode playMode, ref Spread<T> output, out bool valid)
        {
            var groups = clips.Timeline.Groups;
            TrackGroup group = null;
            valid = false;

            for (int i = 0; i < groups.Count; i++)
            {
                if(groups[i].GroupId == groupId)
                {
                    group = groups[i];
                    break;
                }
            }

            tempTrackSearch.Clear();

            if (group != null)
            {
                // This is overwritten to false below if the group holds no tracks of type `T`.
                valid = true;
                
                for(int i = 0; i < group.Tracks.Count; i++)
                {
                    if(group.Tracks[i].DataType == typeof(T))
                        tempTrackSearch.Add(group.Tracks[i]);
                }
            }

            if (tempTrackSearch.Count == 0)
            {
                valid = false;
                // Emptying the output keeps stale slices from an earlier call from being read as
                // results.
                output.SliceCount = 0;
                return;
            }

            int size = SpreadUtilities.SpreadMax(time.SliceCount, tempTrackSearch.Count);

            output.SliceCount = size;

            for (int i = 0; i < size; i++)
            {

                // A missing group or one with no tracks of type T has already returned above.
                var evaluator = GetTrackEvaluator<T>(tempTrackSearch[i % tempTrackSearch.Count]);
                output[i] = evaluator.GetValue((float)time[i].TotalSeconds, playMode);
            }
        }

    }
}
