namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using SeldaVik.Runtime.Timeliner.Evaluators;

    /// <summary>
    /// Makes a track of a data type, adds it to a group and returns the evaluator that samples it
    /// and writes into the track's property. Float gets a Bezier track; every other type, and
    /// float through AddTrack, gets a step track holding each key's value until the next.
    /// </summary>
    public static class TrackFactory
    {
        public static bool CanAdd(Type t)
        {
            return BinaryInterpolatorFactory.CanAdd(t);
        }

        public static ITrackEvaluator AddBezierTrackWithFallback(TrackGroup group, Type type, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            return AddBezierTrackWithFallback(group, NodeProperty.Unknown(type), groupId, trackId, name);
        }

        public static ITrackEvaluator AddBezierTrackWithFallback(TrackGroup group, NodeProperty property, Func<Guid> groupId, Func<Guid> trackId, Func<string> name)
        {
            if (property.DataType != typeof(float))
            {
                return AddTrack(group, property, groupId, trackId, name);
            }

            var track = new FloatBezierTrack(groupId, trackId, property.PropertyName, name);
            Action disposeAction;
            var evaluator = new FloatBezierTrackEvaluator(track, property, property.GetUpdateAction<float>(out disposeAction), disposeAction);
            group.AddTrack(track);
            return evaluator;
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

            var method = typeof(TrackFactory).GetMethod(nameof(AddStepTrack), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            return (ITrackEvaluator)method.MakeGenericMethod(property.DataType).Invoke(null, new object[] { group, property, groupId, trackId, name });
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
