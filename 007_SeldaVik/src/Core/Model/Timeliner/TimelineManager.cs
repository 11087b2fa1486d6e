using System.Linq;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Model.Timeliner
{
    /// <summary>
    /// The timeline manager that nodes take: besides the base's work it finds a track, and the
    /// evaluator of a track, by the names of its group and of the track ("group|track" on a node).
    /// </summary>
    public class TimelineManager : TimelineManagerBase
    {
        public TimelineManager(Timeline timeline) : base(timeline)
        {
        }

        /// <summary>
        /// The first track of that name in the first group of that name, or null.
        /// </summary>
        public ITrack FindTrack(string groupName, string trackName)
        {
            var group = Timeline.Groups.FirstOrDefault(g => g.Name == groupName);
            return group == null ? null : group.Tracks.FirstOrDefault(t => t.Name == trackName);
        }

        /// <summary>
        /// The evaluator of that track, or null when there is no such track or its values are not T.
        /// </summary>
        public ITrackEvaluator<T> FindEvaluator<T>(string groupName, string trackName)
        {
            var track = FindTrack(groupName, trackName);
            return track == null ? null : Evaluators.FirstOrDefault(e => e.Track == track) as ITrackEvaluator<T>;
        }
    }
}
