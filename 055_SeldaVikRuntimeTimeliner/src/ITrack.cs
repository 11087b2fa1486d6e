/*
 * Declares a track contract: a named parameter track with identifiers, raw keyframes and keyframe
 * groups, add and remove operations, detail display settings, and events for added, removed and
 * changed keyframes.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using System.Collections.Generic;
    using SeldaVik.Runtime.Graph;
    using SharpDX;

    public interface ITrack
    {
        string Name { get; }

        IReadOnlyList<Keyframe> RawKeyFrames { get; }

        IReadOnlyList<KeyframeGroup> Ranges { get; }

        void MarkUpdate();

        void Invalidate();

        /// <summary>
        ///     Type of the data contained in this track.
        /// </summary>
        Type DataType { get; }

        Guid TrackId { get; }

        Guid GroupId { get; }

        string ParameterName { get; }

        void RemoveKeyFrame(Keyframe keyframe);

        /// <summary>
        /// Accepts any number of keyframes, including none, through the params array.
        /// </summary>
        void AddKeyFrames(params Keyframe[] keyframes);

        void AddRange(KeyframeGroup range);

        void RemoveRange(KeyframeGroup range);

        /// <summary>
        /// The name comes as a function, so it is computed each time the implementation invokes it.
        /// </summary>
        void ResetName(Func<string> name);

        bool ShowDetails { get; set; }

        int DetailsHeight { get; set; }

        bool Looped { get; set; }

        Vector2 DetailsRange { get; set; }

        event EventHandler<Keyframe> KeyFrameAdded;

        event EventHandler<Keyframe> KeyFrameRemoved;

        event EventHandler KeyFramesChanged;
    }
}
