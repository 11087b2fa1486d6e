/*
 * Defines a named, collapsible group of tracks plus an extension method that flips its collapsed
 * state.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Runtime.Timeliner
{
    public interface ITrackGroup
    {
        string Name { get; }
        bool IsCollapsed { get; set; }
        IReadOnlyList<ITrack> Tracks { get; }

        event EventHandler CollapsedChanged;
    }

    public static class TrackGroupExtensionMethods
    {
        public static void ToggleCollapse(this ITrackGroup trackGroup)
        {
            // Goes through the setter, so an implementation's change notification still fires.
            trackGroup.IsCollapsed = !trackGroup.IsCollapsed;
        }
    }


}
