/*
 * Extension methods that turn a received OffsetObjectArray into patch descriptor DTOs by reading
 * values at fixed positions. Every descriptor starts with the patch id string at position 0,
 * parsed into a Guid. Create node is the only variable-length layout: two counts at positions 5
 * and 6 decide how many strings follow, and ReadStrings reads them. The positions match the
 * argument order that PatchDTOSerializers writes.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands.DTO;

namespace SeldaVik.Core.Commands.Serializers
{
    public static class PatchDTODeserializers
    {
        /// <summary>
        /// Deserializes create node message to descriptor.
        /// </summary>
        /// <param name="message"> The raw message to deserialize. </param>
        /// <returns> Deserialized node descritpor in a structure. </returns>
        /// ------------------------------------------------------------------------
        public static PatchDescriptorDTOs.CreateNode CreateNodeDescriptor(this OffsetObjectArray message)
        {
            // The counts are read first so the variable tail can be sized; without the check a
            // negative count would quietly give an empty array instead of an error.
            int typeArgumentCount = message.As<int>(5);
            int otherArgumentCount = message.As<int>(6);

            if (typeArgumentCount < 0 || otherArgumentCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(message), "Argument counts must not be negative.");
            }

            // Type arguments start right after the seven fixed fields and other arguments follow
            // them directly; for example, with counts 2 and 1 the type arguments come from
            // positions 7 and 8 and the other argument from position 9.
            int k = 7;
            string[] typeArguments = ReadStrings(message, k, typeArgumentCount);
            int j = k + typeArguments.Length;
            string[] otherArguments = ReadStrings(message, j, otherArgumentCount);

            // The fixed fields are read after the tail, and Guid construction throws
            // FormatException on a malformed id string.
            PatchDescriptorDTOs.CreateNode descriptor = new PatchDescriptorDTOs.CreateNode
            {
                PatchId = new System.Guid(message.As<string>(0)),
                NodeId = new System.Guid(message.As<string>(1)),
                SystemName = message.As<string>(2),
                X = message.As<int>(3),
                Y = message.As<int>(4),
                TypeArguments = typeArguments,
                OtherArguments = otherArguments,
            };

            return descriptor;
        }

        /// <summary>
        /// Reads count consecutive strings from start; the checked addition throws
        /// OverflowException instead of wrapping to a negative position.
        /// </summary>
        private static string[] ReadStrings(OffsetObjectArray message, int start, int count)
        {
            // values are read one by one, so a count larger than the message fails on the
            // missing element instead of reserving storage for it up front
            List<string> values = new List<string>();
            for (int i = 0; i < count; i++)
            {
                values.Add(message.As<string>(checked(start + i)));
            }

            return values.ToArray();
        }

        /// <summary>
        /// Move node layout: patch id, node id, then X and Y as ints at positions 2 and 3.
        /// </summary>
        public static PatchDescriptorDTOs.MoveNode MoveNodeDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.MoveNode
            {
                PatchId = new System.Guid(message.As<string>(0)),
                NodeId = new System.Guid(message.As<string>(1)),
                X = message.As<int>(2),
                Y = message.As<int>(3),
            };
        }

        public static PatchDescriptorDTOs.DeleteNode DeleteNodeDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.DeleteNode
            {

                PatchId = new System.Guid(message.As<string>(0)),
                NodeId = new System.Guid(message.As<string>(1)),
            };
        }

        /// <summary>
        /// Link layout: patch id, the two node ids at positions 1 and 2, then the pin names at 3
        /// and 4 in the same order.
        /// </summary>
        public static PatchDescriptorDTOs.CreateLink CreateLinkDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.CreateLink()
            {
                PatchId = new System.Guid(message.As<string>(0)),
                NodeId1 = new System.Guid(message.As<string>(1)),
                NodeId2 = new System.Guid(message.As<string>(2)),
                Pin1 = message.As<string>(3),
                Pin2 = message.As<string>(4)
            };
        }

        /// <summary>
        /// Delete link reads the same five positions as create link.
        /// </summary>
        public static PatchDescriptorDTOs.DeleteLink DeleteLinkDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.DeleteLink()
            {

                PatchId = new System.Guid(message.As<string>(0)),
                NodeId1 = new System.Guid(message.As<string>(1)),
                NodeId2 = new System.Guid(message.As<string>(2)),
                Pin1 = message.As<string>(3),
                Pin2 = message.As<string>(4)
            };
        }

        /// <summary>
        /// Parameter data stays a string here; this decoder does not convert it to the parameter's
        /// type.
        /// </summary>
        public static PatchDescriptorDTOs.SetParameter SetParameterDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.SetParameter()
            {

                PatchId = new System.Guid(message.As<string>(0)),
                NodeId = new System.Guid(message.As<string>(1)),
                ParameterName = message.As<string>(2),
                ParameterData = message.As<string>(3)
            };
        }

        public static PatchDescriptorDTOs.SetScript SetScriptDescriptor(this OffsetObjectArray message)
        {
            return new PatchDescriptorDTOs.SetScript()
            {

                PatchId = new System.Guid(message.As<string>(0)),
                NodeId = new System.Guid(message.As<string>(1)),
                Script = message.As<string>(2)
            };
        }
    }
}
