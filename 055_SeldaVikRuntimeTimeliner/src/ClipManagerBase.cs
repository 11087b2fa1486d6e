/*
 * Owns a Timeline and keeps a list of track evaluators beside it. TrackFactory creates each
 * evaluator when a track is added; the evaluator is recorded here, and lookups later pair tracks
 * back to their evaluators. Most lookups walk the timeline's groups and tracks and return the
 * first match. RemoveTrack removes a track from both the evaluator list and every group.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using SeldaVik.Runtime.Graph;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SharpDX;
    using System.Runtime.CompilerServices;
    using SeldaVik.API;
    using SeldaVik.Runtime.Timeliner.Evaluators;
    using SeldaVik.Runtime.Timeliner.Interpolation;

    public class ClipManagerBase
    {
        /// <summary>
        /// One entry per track added through this class; an evaluator is matched to its track by
        /// reference through its Track property.
        /// </summary>
        List<ITrackEvaluator> evaluators = new List<ITrackEvaluator>();
        private readonly Timeline timeline;

        public ClipManagerBase()
        {
            this.timeline = new Timeline();
        }

        public Timeline Timeline
        {
            get
            {
                return timeline;
            }
        }

        public bool CanAdd(Type t)
        {
            return TrackFactory.CanAdd(t);
        }

        public ITrack AddBezierTrack<T>(TrackGroup group, Func<Guid> trackIdFunc, Func<string> nameFunc)
        {
            // The group-id lambda reads group.GroupId each time it is invoked rather than copying
            // it once. A null evaluator from the factory means the type could not be added, and
            // null is returned.
            var evaluator = TrackFactory.AddBezierTrackWithFallback(group, typeof(T), () => group.GroupId, trackIdFunc, nameFunc);
            if (evaluator != null)
            {
                this.evaluators.Add(evaluator);
                return evaluator.Track;
            }
            else
            {
                return null;
            }
        }

        public ITrack AddTrack(TrackGroup group, Type dataType, Func<Guid> trackIdFunc, Func<string> nameFunc)
        {
            var evaluator = TrackFactory.AddTrack(group, dataType, () => group.GroupId, trackIdFunc, nameFunc);
            if (evaluator != null)
            {
                this.evaluators.Add(evaluator);
                return evaluator.Track;
            }
            else
            {
                return null;
            }
        }

        public ITrackEvaluator<T> GetEvaluator<T>(ITrack track)
        {
            // First throws InvalidOperationException when no evaluator is registered for the
            // track, and the cast throws InvalidCastException when T does not match.
            return (ITrackEvaluator<T>)evaluators.Where(te => te.Track == track).First();
        }

        /// <summary>
        /// Like GetEvaluator, but null when no evaluator is registered for the track or its type
        /// differs from T.
        /// </summary>
        public ITrackEvaluator<T> GetEvaluatorOrNull<T>(ITrack track)
        {
            return evaluators.FirstOrDefault(te => te.Track == track) as ITrackEvaluator<T>;
        }

        public TrackGroup FindGroup(Guid groupId)
        {
            return this.timeline.Groups.FirstOrDefault(g => g.GroupId == groupId);
        }

        public ITrackEvaluator<T> FindEvaluator<T>(string trackname)
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    // The track is matched by the string form of its TrackId together with its
                    // DataType. If that track has no registered evaluator, First throws instead of
                    // returning null.
                    if (track.TrackId.ToString() == trackname && track.DataType == typeof(T))
                    {
                        return (ITrackEvaluator<T>)evaluators.Where(te => te.Track == track).First();
                    }
                }
            }
            return null;
        }

        public ITrackEvaluator<T> FindEvaluator<T>(ITrack track)
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var t in group.Tracks)
                {
                    if (t == track)
                    {
                        return (ITrackEvaluator<T>)evaluators.Where(te => te.Track == t).First();
                    }
                }
            }
            return null;
        }

        public bool HasEvaluator<T>(string trackname)
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    if (track.TrackId.ToString() == trackname && track.DataType == typeof(T))
                    {
                        // Only the first track matching the id and type is checked; the method
                        // returns as soon as that track is found.
                        return evaluators.Where(te => te.Track == track).Count() > 0;
                    }
                }
            }
            return false;
        }

        public ITrack FindTrack(string groupname, string trackname)
        {
            foreach (var group in this.timeline.Groups)
            {
                if (group.Name == groupname)
                {
                    foreach (var track in group.Tracks)
                    {
                        // Names are not unique keys, so the first track with a matching name in
                        // the first matching group wins.
                        if (track.Name == trackname)
                        {
                            return track;
                        }
                    }
                }
            }
            return null;
        }

        public ITrack FindTrackById(Guid uid)
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    if (track.TrackId == uid)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        public Tuple<string, string>[] GetTracks()
        {
            var trackNames = new List<Tuple<string, string>>();

            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    // Each entry pairs a key (the track id string) with a label made of the group
                    // and track names. For example, group "Camera" and track "Fov" give the label
                    // "Camera-Fov".
                    trackNames.Add(new Tuple<string, string>(track.TrackId.ToString(), group.Name + "-" + track.Name));
                }
            }
            return trackNames.ToArray();
        }

        public Tuple<string, string>[] GetGroups()
        {
            var groupNames = new List<Tuple<string, string>>();

            foreach (var group in this.timeline.Groups)
            {
                groupNames.Add(new Tuple<string, string>(group.GroupId.ToString(), group.Name));
            }
            return groupNames.ToArray();
        }

        public ITrack FindTrack(string trackname)
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    if (track.TrackId.ToString() == trackname)
                    {
                        return track;
                    }
                }
            }
            return null;
        }

        public void RemoveTrack(ITrack track)
        {
            // Only the first evaluator registered for the track is removed.
            var evaluator = this.evaluators.Where(te => te.Track == track).FirstOrDefault();
            if (evaluator != null)
            {
                this.evaluators.Remove(evaluator);
            }

            foreach (var group in this.timeline.Groups)
            {
                // The track is handed to every group's RemoveTrack without checking which group
                // holds it.
                group.RemoveTrack(track);
            }
        }

        public void Invalidate()
        {
            foreach (var group in this.timeline.Groups)
            {
                foreach (var track in group.Tracks)
                {
                    // Every track of every group is marked for update.
                    track.MarkUpdate();
                }
            }
        }
    }
}
