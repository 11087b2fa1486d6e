namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using System.Linq;
    using SeldaVik.Runtime.Timeliner.Evaluators;
    using SharpDX;

    /// <summary>
    /// Makes a track of a data type, adds it to a group and returns the evaluator that samples it
    /// and writes into the track's property. Float gets a Bezier track, Vector2, Vector3 and
    /// Color4 a composite of float Bezier channels, and every other type a step track holding
    /// each key's value until the next.
    /// </summary>
    public static class TrackFactory
    {
        public static bool CanAdd(Type t)
        {
            return BinaryInterpolatorFactory.CanAdd(t);
        }

        /// <summary>
        /// Types without a curve fall back to a step track, as in AddTrack.
        /// </summary>
        public static ITrackEvaluator AddBezierTrackWithFallback(TrackGroup group, Type type, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            return AddTrack(group, NodeProperty.Unknown(type), groupId, trackId, name);
        }

        public static ITrackEvaluator AddTrack(TrackGroup group, Type type, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            return AddTrack(group, NodeProperty.Unknown(type), groupId, trackId, name);
        }

        /// <summary>
        /// Returns null for a type CanAdd refuses.
        /// </summary>
        public static ITrackEvaluator AddTrack(TrackGroup group, NodeProperty property, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            if (!CanAdd(property.DataType))
            {
                return null;
            }

            if (property.DataType == typeof(float))
            {
                var evaluator = AddChannel(property, groupId, trackId, name);
                group.AddTrack(evaluator.Track);
                return evaluator;
            }
            if (property.DataType == typeof(Vector2))
            {
                return AddComposite(group, property, groupId, trackId, name, new[] { "X", "Y" }, v => new Vector2(v[0], v[1]));
            }
            if (property.DataType == typeof(Vector3))
            {
                return AddComposite(group, property, groupId, trackId, name, new[] { "X", "Y", "Z" }, v => new Vector3(v[0], v[1], v[2]));
            }
            if (property.DataType == typeof(Color4))
            {
                return AddComposite(group, property, groupId, trackId, name, new[] { "R", "G", "B", "A" }, v => new Color4(v[0], v[1], v[2], v[3]));
            }

            var method = typeof(TrackFactory).GetMethod(nameof(AddStepTrack), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            return (ITrackEvaluator)method.MakeGenericMethod(property.DataType).Invoke(null, new object[] { group, property, groupId, trackId, name });
        }

        private static FloatBezierTrackEvaluator AddChannel(NodeProperty property, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            var track = new FloatBezierTrack(groupId, trackId, property.PropertyName, name);
            Action disposeAction;
            return new FloatBezierTrackEvaluator(track, property, property.GetUpdateAction<float>(out disposeAction), disposeAction);
        }

        /// <summary>
        /// One float Bezier channel per component, named after it, with an id of its own. Only the
        /// composite goes into the group.
        /// </summary>
        private static ITrackEvaluator AddComposite<T>(TrackGroup group, NodeProperty property, Func<Guid> groupId, Func<Guid> trackId, Func<string> name, string[] channelNames, Func<float[], T> join)
        {
            var channels = channelNames.Select(c =>
            {
                var channelId = Guid.NewGuid();
                return AddChannel(NodeProperty.Unknown(typeof(float)), groupId, () => channelId, () => c);
            }).ToArray();
            var track = new CompositeTrack(typeof(T), groupId, trackId, name, property.PropertyName, channels.Select(c => c.Track).ToList());
            Action disposeAction;
            var evaluator = new CompositeTrackEvaluator<T>(track, channels, property, join, property.GetUpdateAction<T>(out disposeAction));
            group.AddTrack(track);
            return evaluator;
        }

        private static ITrackEvaluator AddStepTrack<T>(TrackGroup group, NodeProperty property, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            var track = new StepTrack<T>(groupId, trackId, property.PropertyName, name);
            Action disposeAction;
            var evaluator = new StepTrackEvaluator<T>(track, property, property.GetUpdateAction<T>(out disposeAction), default(T), disposeAction);
            group.AddTrack(track);
            return evaluator;
        }
    }
}
