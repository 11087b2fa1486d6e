/*
 * Declares unsealed, field-only descriptors for timeline edits on a node parameter's track. The
 * edits are creating and deleting tracks, and creating, moving, re-valuing, re-interpolating,
 * deleting and adjusting the handles of keyframes. Every descriptor finds its track through
 * PatchId, NodeId and ParameterName. Keyframe descriptors add a UniqueId that names the keyframe
 * itself.
 */
using System;

namespace SeldaVik.Core.Commands.DTO
{
    public class TimelineDescriptorDTOs
    {
        public class CreateTrack
        {
            public Guid PatchId;
            
            public Guid NodeId;
            public string ParameterName;
            public bool PreferBezier;
        }
        
        public class DeleteTrack
        {
            public Guid PatchId;
            public Guid NodeId;
            public string ParameterName;
        }

        public class CreateKeyframe
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;

            public float Time;
            /// <summary>
            /// Typed as object so that any argument type can travel. The readers copy the raw
            /// element at its index and do no conversion.
            /// </summary>
            public object Value;
            public Guid UniqueId;

            public Guid ParentKeyframeId;
        }

        public class MoveKeyframe
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            public float Time;
        }
        
        public class SetKeyframeValue
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            public object Value;
 
        }
        
        public class SetKeyFrameInterpolation
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            /// <summary>
            /// Both travel as plain ints and are read back with As&lt;int&gt;.
            /// </summary>
            public int Interpolation;
            public int Ease;
        }
        
        public class DeleteKeyframe
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
        }
        
        public class SetKeyFrameHandleValue
        {
            public Guid PatchId;

            public Guid NodeId;
            public string ParameterName;
            public Guid UniqueId;
            /// <summary>
            /// Sent and read as an int rather than a bool, so any integer value passes through
            /// unchanged.
            /// </summary>
            public int Left;
            public float Time;
            public object  Value;

        }


    }
}
