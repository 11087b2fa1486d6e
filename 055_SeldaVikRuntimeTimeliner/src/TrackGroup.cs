/*
 * Keeps a list of tracks under one group id and name, plus a collapsed flag. CollapsedChanged is
 * raised only when the flag actually changes. Tracks are added and removed by reference. The
 * read-only list handed out is the live list itself, so later additions and removals show through
 * it.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Timeliner
{
    /// <summary>
    /// Named group of tracks. Id and name are read through their functions on every access.
    /// </summary>
    public class TrackGroup : ITrackGroup
    {
        private readonly Func<Guid> groupId;
        private readonly Func<string> name;
        private readonly List<ITrack> tracks = new List<ITrack>();
        private bool isCollapsed;

        public event EventHandler CollapsedChanged;

        public TrackGroup(Func<Guid> groupId, Func<string> name)
        {
            this.groupId = groupId;
            this.name = name;
        }

        public Guid GroupId
        {
            get { return groupId(); }
        }

        public string Name
        {
            get { return name(); }
        }

        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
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

        public IReadOnlyList<ITrack> Tracks
        {
            get { return tracks; }
        }

        public void AddTrack(ITrack track)
        {
            // There is no duplicate check; adding the same track twice lists it twice.
            tracks.Add(track);
        }

        public void RemoveTrack(ITrack track)
        {
            // List.Remove drops only the first occurrence, and a track not in the group is
            // ignored.
            tracks.Remove(track);
        }
    }
}
