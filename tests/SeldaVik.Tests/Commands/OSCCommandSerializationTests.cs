/*
 * Checks the OSC encoding used for runtime commands: descriptors are serialized to OSC messages,
 * packed into raw bytes, unpacked, and turned back into descriptors or dispatched commands.
 * CreateNodeFactory maps the /addnode address to a command that appends the decoded descriptor to
 * whatever target the dispatcher has attached under its patch id. The other tests pin down the
 * byte layout, reading bounded by a given length, and the rejection of unsupported arguments and
 * tags.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Commands;
using SeldaVik.Core.Commands.Common;
using SeldaVik.Core.Commands.DTO;
using SeldaVik.Core.Commands.Serialization;
using SeldaVik.Core.Commands.Serializers;
using Xunit;

namespace SeldaVik.Tests.Commands
{
    public class OSCCommandSerializationTests
    {
        // Stands in for OSCBaseCommandDictionaryFactory: decodes /addnode into a command that
        // hands the descriptor to its target.
        private class CreateNodeFactory : IOSCCommandDictionaryFactory
        {
            /// <summary>
            /// A processor consults this address-to-decoder map: each entry receives the message's
            /// values as an OffsetObjectArray and returns the command to queue.
            /// </summary>
            public IReadOnlyDictionary<string, Func<OffsetObjectArray, IRuntimeCommand>> GetCommands()
            {
                return new Dictionary<string, Func<OffsetObjectArray, IRuntimeCommand>>
                {
                    ["/addnode"] = data =>
                    {
                        var dto = data.CreateNodeDescriptor();
                        // The command is keyed by the descriptor's PatchId, so it only reaches a
                        // target attached under that same id.
                        return new RuntimeCommand<List<PatchDescriptorDTOs.CreateNode>>(dto.PatchId, created =>
                        {
                            created.Add(dto);
                            return RuntimeCommandResult.SuccessResult;
                        });
                    }
                };
            }
        }

        [Fact]
        public void CreateNodeBundleTravelsAsBytesAndRunsOnItsPatch()
        {
            var sent = new PatchDescriptorDTOs.CreateNode
            {
                PatchId = Guid.NewGuid(), NodeId = Guid.NewGuid(), SystemName = "flt.automaton.lfo",
                X = 12, Y = -40, TypeArguments = new[] { "System.Single" }, OtherArguments = new[] { "a", "bc" }
            };
            var bundle = new OSCBundle();
            // The descriptor is appended twice, so the bundle carries two messages and the
            // dispatch must yield two commands.
            bundle.Append(sent.SerializeToOSC());
            bundle.Append(sent.SerializeToOSC());

            // Unpacking from BinaryData puts the bundle through its full byte form rather than
            // reusing the objects in memory.
            var packet = OSCPacket.Unpack(bundle.BinaryData);
            var dispatcher = new RuntimeCommandDispatcher();
            var created = new List<PatchDescriptorDTOs.CreateNode>();
            // The list is the command target for this patch id, and each executed command adds its
            // descriptor to it.
            dispatcher.AttachCommandTarget(sent.PatchId, created);
            dispatcher.AppendBundle(new OSCCommandProcessor(new CreateNodeFactory()).GetBundle(packet));
            // ExecuteCommands runs the queued commands against their attached targets, so the list
            // is filled by this point.
            dispatcher.ExecuteCommands();

            Assert.Equal(2, created.Count);
            // Both entries come from the same descriptor; the second is checked, which confirms
            // the bundle's later element was decoded too.
            var got = created[1];
            Assert.Equal(sent.NodeId, got.NodeId);
            Assert.Equal("flt.automaton.lfo", got.SystemName);
            Assert.Equal(-40, got.Y);
            Assert.Equal(sent.TypeArguments, got.TypeArguments);
            Assert.Equal(sent.OtherArguments, got.OtherArguments);
        }

        [Fact]
        public void TimelineKeyframeKeepsItsIdsTimeAndValueThroughBytes()
        {
            var sent = new TimelineDescriptorDTOs.CreateKeyframe
            {
                PatchId = Guid.NewGuid(), NodeId = Guid.NewGuid(), ParameterName = "Amplitude",
                Time = 2.5f, Value = true, UniqueId = Guid.NewGuid(), ParentKeyframeId = Guid.Empty
            };

            // The message's Values are decoded starting at offset 0, the position of the first
            // argument.
            var message = (OSCMessage)OSCPacket.Unpack(sent.ToOSCMessage().BinaryData);
            var got = new OffsetObjectArray(message.Values, 0).CreateTimelineKeyFrameDescriptor();

            Assert.Equal("/tmaddkeyframe", message.Address);
            Assert.Equal(sent.PatchId, got.PatchId);
            Assert.Equal(sent.UniqueId, got.UniqueId);
            // An empty Guid parent id has to come back as empty rather than being dropped or
            // altered.
            Assert.Equal(Guid.Empty, got.ParentKeyframeId);
            Assert.Equal(2.5f, got.Time);
            Assert.Equal(true, got.Value);
        }

        [Fact]
        public void EncodingFollowsOSC10Layout()
        {
            // The example of the OSC 1.0 specification.
            var message = new OSCMessage("/oscillator/4/frequency");
            message.Append(440f);
            // Under OSC 1.0 the address is null-terminated and padded to a multiple of four bytes,
            // then comes the type tag string, padded the same way, and then the argument.
            Assert.Equal(new byte[]
            {
                0x2f, 0x6f, 0x73, 0x63, 0x69, 0x6c, 0x6c, 0x61, 0x74, 0x6f, 0x72, 0x2f,
                0x34, 0x2f, 0x66, 0x72, 0x65, 0x71, 0x75, 0x65, 0x6e, 0x63, 0x79, 0x00,
                0x2c, 0x66, 0x00, 0x00, 0x43, 0xdc, 0x00, 0x00
            }, message.BinaryData);

            // A string of 4 bytes still takes a terminating null, padded to 8; a blob of 5 to 8.
            var padded = new OSCMessage("/abc");
            padded.Append(new byte[] { 1, 2, 3, 4, 5 });
            Assert.Equal(new byte[]
            {
                0x2f, 0x61, 0x62, 0x63, 0, 0, 0, 0, 0x2c, 0x62, 0, 0,
                0, 0, 0, 5, 1, 2, 3, 4, 5, 0, 0, 0
            }, padded.BinaryData);

            // A bundle: "#bundle", time tag 1 (immediately), then each element's size and bytes.
            var bundle = new OSCBundle();
            // A message with no arguments still carries its tag string, so its size is 8 bytes of
            // padded address plus 4 of tag string, which is 12.
            bundle.Append(new OSCMessage("/abc"));
            Assert.Equal(new byte[]
            {
                0x23, 0x62, 0x75, 0x6e, 0x64, 0x6c, 0x65, 0, 0, 0, 0, 0, 0, 0, 0, 1,
                0, 0, 0, 12, 0x2f, 0x61, 0x62, 0x63, 0, 0, 0, 0, 0x2c, 0, 0, 0
            }, bundle.BinaryData);
        }

        [Fact]
        public void DecodingReadsOnlyTheGivenLengthOfAReceiveBuffer()
        {
            var message = new OSCMessage("/tmaddtrack");
            message.Append(7);
            message.Append("x");
            // The buffer is larger than the message, as a receive buffer would be; only the first
            // bytes.Length bytes are meaningful.
            byte[] buffer = new byte[256];
            byte[] bytes = message.BinaryData;
            Array.Copy(bytes, buffer, bytes.Length);
            // A stray byte just past the message would change the parse if the decoder read beyond
            // the length it was given.
            buffer[bytes.Length] = (byte)'#';

            // The message is 24 bytes: "/tmaddtrack" plus its null (12), the tag string for an int
            // and a string (4), the int (4), and "x" padded (4).
            var got = (OSCMessage)OSCPacket.Unpack(buffer, bytes.Length);

            Assert.False(got.IsBundle());
            Assert.Equal(new object[] { 7, "x" }, got.Values);
            // Cutting off the last 4 bytes removes the string argument, so the decoder must fail
            // with InvalidDataException rather than return a partial message.
            Assert.Throws<System.IO.InvalidDataException>(() => OSCPacket.Unpack(buffer, bytes.Length - 4));
        }

        [Fact]
        public void UnknownArgumentsAndTagsAreRefused()
        {
            var message = new OSCMessage("/a");
            // Point is not an argument type the message accepts, so Append throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => message.Append(new System.Drawing.Point()));
            // A bundle element must be a packet, so appending a plain int is refused.
            Assert.Throws<ArgumentException>(() => new OSCBundle().Append(1));

            // A hand-built packet with a valid address and one type tag that the decoder refuses
            // with InvalidDataException.
            byte[] unknownTag = { 0x2f, 0x61, 0, 0, 0x2c, 0x7a, 0, 0 };
            Assert.Throws<System.IO.InvalidDataException>(() => OSCPacket.Unpack(unknownTag));
        }
    }
}
