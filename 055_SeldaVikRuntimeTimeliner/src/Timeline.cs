using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// The groups of tracks and the rulers of one timeline, with its tempo and length.
    /// </summary>
    public class Timeline
    {
        private readonly List<TrackGroup> groups = new List<TrackGroup>();
        private readonly List<Ruler> rulers = new List<Ruler>();

        public int BPM { get; set; }

        public float MaxTime { get; set; }

        public IReadOnlyList<TrackGroup> Groups
        {
            get { return groups; }
        }

        /// <summary>
        /// Kept in ascending time order.
        /// </summary>
        public IReadOnlyList<Ruler> Rulers
        {
            get { return rulers; }
        }

        /// <summary>
        /// Every track of every group, in group order.
        /// </summary>
        public IReadOnlyList<ITrack> AllTracks
        {
            get { return groups.SelectMany(g => g.Tracks).ToList(); }
        }

        public TrackGroup AddGroup(Func<Guid> groupId, Func<string> name)
        {
            var group = new TrackGroup(groupId, name);
            groups.Add(group);
            return group;
        }

        public void AddRuler(float time)
        {
            rulers.Add(new Ruler(time));
            rulers.Sort(new RulerComparer());
        }

        public ITrack FindTrackById(Guid uid)
        {
            return AllTracks.FirstOrDefault(t => t.TrackId == uid);
        }

        /// <summary>
        /// Drops every group, with its tracks, and every ruler.
        /// </summary>
        public void Clear()
        {
            groups.Clear();
            rulers.Clear();
        }
    }
}
