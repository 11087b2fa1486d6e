/*
 * Extension methods that turn each timeline descriptor into an OSCMessage. The address names the
 * operation and the arguments follow a fixed order. The append order is what
 * TimelineDTODeserializers reads back by index. The addresses are what the receiving side looks
 * up, so changing either side alone breaks the round trip.
 */
using SeldaVik.Core.Collections;
using static SeldaVik.Core.Commands.DTO.TimelineDescriptorDTOs;

namespace SeldaVik.Core.Commands.Serializers
{
    public static class TimelineDTOSerializers
    {
        public static OSCMessage ToOSCMessage(this CreateTrack dto)
        {
            OSCMessage message = new OSCMessage("/tmaddtrack");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            // The bool is sent as an int: true becomes 1 and false becomes 0. The reader turns it
            // back into a bool with ParseBool.
            message.Append(dto.PreferBezier ? 1 : 0);
            return message;
        }

        public static OSCMessage ToOSCMessage(this DeleteTrack dto)
        {
            OSCMessage message = new OSCMessage("/tmdeletetrack");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            return message;
        }
        
        public static OSCMessage ToOSCMessage(this MoveKeyframe dto)
        {
            OSCMessage message = new OSCMessage("/tmmovekeyframe");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            message.Append(dto.UniqueId);
            // Time goes last, after UniqueId, to match index 4 on the reading side.
            message.Append(dto.Time);
            return message;
            
        }
        
        public static OSCMessage ToOSCMessage(this SetKeyframeValue dto)
        {
            OSCMessage message = new OSCMessage("/tmkeyframevalue");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            message.Append(dto.UniqueId);
            // Value is passed on as the object it holds, with no conversion here.
            message.Append(dto.Value);
            return message;
        }
        
        public static OSCMessage ToOSCMessage(this SetKeyFrameInterpolation dto)
        {
            OSCMessage message = new OSCMessage("/tmkeyframeinter");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            message.Append(dto.UniqueId);
            // Both ints go as they are. The reader expects Interpolation at index 4 and Ease at
            // index 5.
            message.Append(dto.Interpolation);
            message.Append(dto.Ease);
            return message;
        }
        
        public static OSCMessage ToOSCMessage(this DeleteKeyframe dto)
        {
            OSCMessage message = new OSCMessage("/tmdeletekeyframe");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            message.Append(dto.UniqueId);
            return message;
        }
        
        public static OSCMessage ToOSCMessage(this CreateKeyframe dto)
        {
            OSCMessage message = new OSCMessage("/tmaddkeyframe");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            // Time and Value come before UniqueId for this address, unlike the other keyframe
            // messages. ParentKeyframeId closes the list at index 6.
            message.Append(dto.Time);
            message.Append(dto.Value);
            message.Append(dto.UniqueId);
            message.Append(dto.ParentKeyframeId);
            return message;
        }
        
        public static OSCMessage ToOSCMessage(this SetKeyFrameHandleValue dto)
        {
            OSCMessage message = new OSCMessage("/tmhandlevalue");
            message.Append(dto.PatchId);
            message.Append(dto.NodeId);
            message.Append(dto.ParameterName);
            message.Append(dto.UniqueId);
            // Left comes before Time and Value, which gives indices 4, 5 and 6.
            message.Append(dto.Left);
            message.Append(dto.Time);
            message.Append(dto.Value);
            return message;
        }

        
    }


}
