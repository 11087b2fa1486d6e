namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SeldaVik.API;
    using SeldaVik.Core;
    using SeldaVik.Runtime.Graph;

    /// <summary>
    /// Owns the project's timeline, its player and the evaluators of its tracks. Each frame
    /// Evaluate stamps the player's time and has every evaluator write its track's value at that
    /// time into its node parameter or pin. Tracks are grouped by the patch holding their node.
    /// </summary>
    public class TimelineManagerBase
    {
        /// <summary>
        /// Id under which the timeline takes remote commands.
        /// </summary>
        public static readonly Guid TargetId = new Guid("6d1c1f0e-3b52-4c2a-9a55-0f1e7d3c9b21");

        public class TrackAddedEventArgs : EventArgs
        {
            public readonly INode Node;
            public readonly INodeParameter Parameter;
            public readonly ITrack track;
            public readonly bool asBezier;

            public TrackAddedEventArgs(INode node, INodeParameter parameter, ITrack track, bool asBezier)
            {
                this.Node = node;
                this.Parameter = parameter;
                this.track = track;
                this.asBezier = asBezier;
            }
        }

        private readonly Timeline timeline;
        private readonly TimelinePlayer player = new TimelinePlayer();
        private readonly List<ITrackEvaluator> evaluators = new List<ITrackEvaluator>();

        public event EventHandler BeginEvaluate;
        public event EventHandler EndEvaluate;
        public event EventHandler<TrackAddedEventArgs> TrackAdded;

        public TimelineManagerBase(Timeline timeline)
        {
            this.timeline = timeline;
            this.ThreadCount = 1;
        }

        public Timeline Timeline
        {
            get { return timeline; }
        }

        public TimelinePlayer Player
        {
            get { return player; }
        }

        public IReadOnlyList<ITrackEvaluator> Evaluators
        {
            get { return evaluators; }
        }

        /// <summary>
        /// Above 1, the evaluators run in parallel on up to this many threads.
        /// </summary>
        public int ThreadCount { get; set; }

        public void Evaluate()
        {
            BeginEvaluate?.Invoke(this, EventArgs.Empty);

            player.Update();
            var time = (float)player.CurrentTime.TotalSeconds;

            if (ThreadCount > 1)
            {
                Parallel.For(0, evaluators.Count, new ParallelOptions { MaxDegreeOfParallelism = ThreadCount }, i => evaluators[i].Update(time));
            }
            else
            {
                for (int i = 0; i < evaluators.Count; i++)
                {
                    evaluators[i].Update(time);
                }
            }

            EndEvaluate?.Invoke(this, EventArgs.Empty);
        }

        public void Invalidate()
        {
            foreach (var track in timeline.AllTracks)
            {
                track.MarkUpdate();
            }
        }

        /// <summary>
        /// A Bezier track (step for types without a curve) in the group of the node's patch, the
        /// first item of the hierarchy. A parameter that has a track already keeps it.
        /// </summary>
        public ITrack RegisterTrack(HierarchyItem[] hierarchy, INode node, INodeParameter parameter)
        {
            var existing = GetTrack(parameter);
            if (existing != null)
            {
                return existing;
            }
            var group = GetGroup(hierarchy[0].UniqueId, hierarchy[0].NameGetter);
            return Add(node, parameter, TrackFactory.AddTrack(group, NodeProperty.AsParameter(node, parameter), () => group.GroupId, () => node.Id, new DefaultTrackNameFactory().GetName(node)), true);
        }

        public ITrack RegisterTrack(HierarchyItem[] hierarchy, INode node, IDataSinkPinInstance pin)
        {
            var existing = evaluators.FirstOrDefault(e => e.Track.TrackId == node.Id && e.Track.ParameterName == pin.Name);
            if (existing != null)
            {
                return existing.Track;
            }
            var group = GetGroup(hierarchy[0].UniqueId, hierarchy[0].NameGetter);
            return Add(node, null, TrackFactory.AddTrack(group, NodeProperty.AsPin(node, pin), () => group.GroupId, () => node.Id, new DefaultTrackNameFactory().GetName(node)), true);
        }

        /// <summary>
        /// With preferBezier a Bezier track as above; without, a track of keys interpolated by
        /// their own interpolation mode.
        /// </summary>
        public ITrack RegisterTrack(INode node, INodeParameter parameter, bool preferBezier)
        {
            var existing = GetTrack(parameter);
            if (existing != null)
            {
                return existing;
            }
            var group = GetGroup(node.ParentPatch.Id, null);
            var name = new DefaultTrackNameFactory().GetName(node);
            ITrackEvaluator evaluator;
            if (preferBezier)
            {
                evaluator = TrackFactory.AddTrack(group, NodeProperty.AsParameter(node, parameter), () => group.GroupId, () => node.Id, name);
            }
            else
            {
                var method = typeof(TimelineManagerBase).GetMethod(nameof(NewTrack), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                var track = (ITrack)method.MakeGenericMethod(parameter.ParameterType).Invoke(null, new object[] { group, node, parameter, name });
                evaluator = BinaryInterpolatorFactory.GetBinaryEvaluator(track, node, parameter);
                if (evaluator != null)
                {
                    group.AddTrack(track);
                }
            }
            return Add(node, parameter, evaluator, preferBezier);
        }

        private static ITrack NewTrack<T>(TrackGroup group, INode node, INodeParameter parameter, Func<string> name)
        {
            return new Track<T>(() => group.GroupId, () => node.Id, parameter.Name, name);
        }

        private ITrack Add(INode node, INodeParameter parameter, ITrackEvaluator evaluator, bool asBezier)
        {
            if (evaluator == null)
            {
                return null;
            }
            evaluators.Add(evaluator);
            TrackAdded?.Invoke(this, new TrackAddedEventArgs(node, parameter, evaluator.Track, asBezier));
            return evaluator.Track;
        }

        private TrackGroup GetGroup(Guid groupId, Func<string> name)
        {
            var group = timeline.Groups.FirstOrDefault(g => g.GroupId == groupId);
            return group ?? timeline.AddGroup(() => groupId, name ?? (() => ""));
        }

        /// <summary>
        /// The track that drives the parameter, or null.
        /// </summary>
        public ITrack GetTrack(INodeParameter parameter)
        {
            var evaluator = evaluators.FirstOrDefault(e => e.Parameter == parameter);
            return evaluator != null ? evaluator.Track : null;
        }

        public bool HasEvaluator(ITrack track)
        {
            return evaluators.Any(e => e.Track == track);
        }

        /// <summary>
        /// Throws when the track has no evaluator or T is not its type.
        /// </summary>
        public ITrackEvaluator<T> GetEvaluator<T>(ITrack track)
        {
            return (ITrackEvaluator<T>)evaluators.First(e => e.Track == track);
        }

        /// <summary>
        /// Seeks to the first ruler after the current time; past the last ruler nothing happens.
        /// </summary>
        public void SeekToNextRuler()
        {
            var time = (float)player.CurrentTime.TotalSeconds;
            var ruler = timeline.Rulers.FirstOrDefault(r => r.Time > time);
            if (ruler != null)
            {
                player.Seek(ruler.Time);
            }
        }

        /// <summary>
        /// Seeks to the last ruler before the current time less epsilon, so a small epsilon lets a
        /// ruler just passed be skipped; before the first ruler the time goes back to 0.
        /// </summary>
        public void SeekToPreviousRuler(float epsilon)
        {
            var time = (float)player.CurrentTime.TotalSeconds - epsilon;
            var ruler = timeline.Rulers.LastOrDefault(r => r.Time < time);
            player.Seek(ruler != null ? ruler.Time : 0);
        }
    }
}
