/*
 * Declares sealed, field-only descriptors for timeline track and keyframe edits, with the same
 * names and fields as the unsealed set. A track is addressed by patch, node and parameter name,
 * and a keyframe also by its UniqueId. Messages carry these fields by position, so the order in
 * which the fields are declared does not matter.
 */
using System;

namespace SeldaVik.Core.Commands.DTO
{
    public class TimelineDescriptorDTOs
    {
        public sealed class CreateTrack
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public bool PreferBezier;
        }

        public sealed class DeleteTrack
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
        }

        public sealed class CreateKeyframe
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            /// <summary>
            /// The declaration order here is not the message order. The readers and writers place
            /// Time, Value, UniqueId and ParentKeyframeId at argument indices 3 to 6.
            /// </summary>
            public Guid ParentKeyframeId;
            public Guid UniqueId;
            public float Time;
            public object Value;
        }

        public sealed class MoveKeyframe
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            public float Time;
        }

        public sealed class DeleteKeyframe
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
        }

        public sealed class SetKeyframeValue
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            public object Value;
        }

        public sealed class SetKeyFrameInterpolation
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            
            public int Interpolation;
            public int Ease;
        }

        public sealed class SetKeyFrameHandleValue
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            
            /// <summary>
            /// An int rather than a bool. On the wire it sits at index 4, ahead of Time at index 5
            /// and Value at index 6.
            /// </summary>
            public int Left;
            public float Time;
            public Object Value;
        }
    }
}
