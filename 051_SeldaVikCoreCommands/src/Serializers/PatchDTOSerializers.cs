/*
 * Extension methods that write each patch descriptor DTO into an OSCMessage under its own address,
 * appending arguments in the order the deserializers read them back. Guids are sent as strings
 * through ToString, and coordinates as ints.
 */
using SeldaVik.Core.Commands.DTO;

namespace SeldaVik.Core.Commands.Serializers
{
    public static class PatchDTOSerializers
    {
        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.CreateNode dto)
        {
            var createNodeMessage = new OSCMessage("/addnode");

            createNodeMessage.Append(dto.PatchId.ToString());
            createNodeMessage.Append(dto.NodeId.ToString());
            createNodeMessage.Append(dto.SystemName);
            createNodeMessage.Append(dto.X);
            createNodeMessage.Append(dto.Y);

            // Both counts are written before either array so the receiver can tell where the type
            // arguments end; for two type arguments and one other argument the message carries 2
            // and 1, then the three strings.
            createNodeMessage.Append(dto.TypeArguments.Length);
            createNodeMessage.Append(dto.OtherArguments.Length);

            // Type arguments must come before the other arguments; swapping these loops would
            // shift every string the decoder assigns.
            for (int i = 0; i < dto.TypeArguments.Length; i++)
            {
                createNodeMessage.Append(dto.TypeArguments[i]);
            }

            for (int i = 0; i < dto.OtherArguments.Length; i++)
            {
                createNodeMessage.Append(dto.OtherArguments[i]);
            }

            return createNodeMessage;
        }

        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.DeleteNode dto)
        {
            var createNodeMessage = new OSCMessage("/deletenode");

            createNodeMessage.Append(dto.PatchId.ToString());
            createNodeMessage.Append(dto.NodeId.ToString());

            return createNodeMessage;
        }

        /// <summary>
        /// Move node writes the id pair and then the new X and Y, which the decoder reads at
        /// positions 2 and 3.
        /// </summary>
        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.MoveNode dto)
        {
            var createNodeMessage = new OSCMessage("/movenode");

            createNodeMessage.Append(dto.PatchId.ToString());
            createNodeMessage.Append(dto.NodeId.ToString());
            createNodeMessage.Append(dto.X);
            createNodeMessage.Append(dto.Y);

            return createNodeMessage;
        }

        /// <summary>
        /// Link messages write both node ids before the pins; create and delete link share this
        /// layout and differ only in address.
        /// </summary>
        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.CreateLink dto)
        {
            var message = new OSCMessage("/addlink");
            message.Append(dto.PatchId.ToString());
            message.Append(dto.NodeId1.ToString());
            message.Append(dto.NodeId2.ToString());
            message.Append(dto.Pin1);
            message.Append(dto.Pin2);

            return message;
        }

        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.DeleteLink dto)
        {
            var message = new OSCMessage("/deletelink");
            message.Append(dto.PatchId.ToString());
            message.Append(dto.NodeId1.ToString());
            message.Append(dto.NodeId2.ToString());
            message.Append(dto.Pin1);
            message.Append(dto.Pin2);

            return message;
        }

        /// <summary>
        /// ParameterData goes out as the string value that the decoder reads back at position 3.
        /// </summary>
        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.SetParameter dto)
        {
            var message = new OSCMessage("/setparameter");
            message.Append(dto.PatchId.ToString());
            message.Append(dto.NodeId.ToString());
            message.Append(dto.ParameterName);
            message.Append(dto.ParameterData);

            return message;
        }

        /// <summary>
        /// The script is one string argument after the two ids.
        /// </summary>
        public static OSCMessage SerializeToOSC(this PatchDescriptorDTOs.SetScript dto)
        {
            var message = new OSCMessage("/setscript");
            message.Append(dto.PatchId.ToString());
            message.Append(dto.NodeId.ToString());
            message.Append(dto.Script);

            return message;
        }
    }
}
