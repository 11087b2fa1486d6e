/*
 * Extension methods that read timeline descriptors out of an OffsetObjectArray holding an OSC
 * message's arguments. Each field is read from a fixed position. The indices mirror the append
 * order in TimelineDTOSerializers, so a field moved on one side must move on the other. Guids,
 * strings, floats and ints come through As<T>. Value fields keep the raw element at their index,
 * unconverted.
 */
using System;
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Commands.DTO.TimelineDescriptorDTOs;

namespace SeldaVik.Core.Commands.Serializers
{
    public static class TimelineDTODeserializers
    {
        public static CreateTrack CreateTimelineTrackDescriptor(this OffsetObjectArray message)
        {
            // PreferBezier goes through ParseBool because the writer sends it as the int 1 or 0,
            // not as a bool.
            CreateTrack descriptor = new CreateTrack
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                PreferBezier = message.ParseBool(3)
            };

            return descriptor;
        }

        public static CreateKeyframe CreateTimelineKeyFrameDescriptor(this OffsetObjectArray message)
        {
            // Ids and name sit at 0 to 2, Time at 3 and Value at 4, then UniqueId at 5 and
            // ParentKeyframeId at 6, so a full message has seven arguments.
            return new CreateKeyframe
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                Time = message.As<float>(3),
                Value = message[4],
                UniqueId = message.As<System.Guid>(5),
                ParentKeyframeId = message.As<System.Guid>(6)
                
            };
        }
        /// <summary>
        /// Here Time comes after UniqueId, at index 4. In a keyframe creation Time comes before the
        /// id.
        /// </summary>
        public static MoveKeyframe MoveTimelineKeyFrameDescriptor(this OffsetObjectArray message)
        {
            return new MoveKeyframe
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                UniqueId = message.As<System.Guid>(3),
                Time = message.As<float>(4)
            };
        }

        /// <summary>
        /// The keyframe is named at index 3 and the raw new value is taken from index 4.
        /// </summary>
        public static SetKeyframeValue TimelineKeyFrameValueDescriptor(this OffsetObjectArray message)
        {
            return new SetKeyframeValue
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                UniqueId = message.As<System.Guid>(3),
                Value = message[4]
            };
        }
        
        /// <summary>
        /// Interpolation is read as int at index 4 and Ease at index 5, after the keyframe id.
        /// </summary>
        public static SetKeyFrameInterpolation TimelineKeyFrameInterpolationDescriptor(this OffsetObjectArray message)
        {
            return new SetKeyFrameInterpolation
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                UniqueId = message.As<System.Guid>(3),
                Interpolation = message.As<int>(4),
                Ease = message.As<int>(5)
            };
        }
        
        /// <summary>
        /// Reads the same three leading fields as a track creation but no flag. The writer sends
        /// these under /tmdeletetrack.
        /// </summary>
        public static DeleteTrack DeleteTimeLineTrackDescriptor(this OffsetObjectArray message)
        {
            return new DeleteTrack
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2)
            };
        }
        /// <summary>
        /// Four arguments: the track address at 0 to 2 and the keyframe UniqueId at 3.
        /// </summary>
        public static DeleteKeyframe DeleteTimeLineKeyFrameDescriptor(this OffsetObjectArray message)
        {
            return new DeleteKeyframe
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                UniqueId = message.As<System.Guid>(3)
            };
        }
        /// <summary>
        /// Left is read as int at index 4, then Time at 5 and the raw Value at 6, seven arguments
        /// in all.
        /// </summary>
        public static SetKeyFrameHandleValue SetHandleKeyFrameDescriptor(this OffsetObjectArray message)
        {
            return new SetKeyFrameHandleValue
            {
                PatchId = message.As<System.Guid>(0),
                NodeId = message.As<System.Guid>(1),
                ParameterName = message.As<string>(2),
                UniqueId = message.As<Guid>(3),
                Left = message.As<int>(4),
                Time = message.As<float>(5),
                Value = message[6]
            };
        }

    }
    
   
}
