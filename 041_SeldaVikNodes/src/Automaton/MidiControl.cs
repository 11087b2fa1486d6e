/*
 * MIDI-driven nodes. A root Clock node drives the timeline player from the context's time-set
 * event while it is enabled. Note and Control nodes turn matching incoming MIDI messages into a
 * float output. All three do their work in event handlers rather than in Evaluate, which is empty.
 * The Note and Control nodes subscribe to MidiDeviceManager in their constructors and unsubscribe
 * in Dispose. Their handler reads the parameters and the output pin that AssignContainer creates.
 * A Learn parameter switches the handler between capturing the address of the next message and
 * filtering messages by that address.
 */
namespace SeldaVik.Nodes.Automaton
{
    using System;
    using SeldaVik.Graph.Interface;
    using SeldaVik.API;
    using SeldaVik.Core.Inputs.Midi;
    using SeldaVik.Core;
    using SeldaVik.Core.Model.Timeliner;

    [RootPatchNode(Name = "Clock", Category = "Midi", AlwaysRun = true, SystemName = "flt.automaton.midi")]
    public class MidiClockReceiverNode : IRootNodeInstance
    {
        private readonly MidiDeviceManager midi;
        private readonly TimelineManager tl;
        private INodeParameter<int> index;
        private INodeParameter<bool> enabled;
        private IFlareContext ctx;

        public MidiClockReceiverNode(MidiDeviceManager midi, TimelineManager tl)
        {
            this.midi = midi;
            this.tl = tl;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            // Defaults to false, so OnTimeSet only clears externalControl until the node is
            // switched on.
            enabled = container.CreateParameter<bool>("Enabled", false);
            index = container.CreateParameter<int>("Index", 0);
            // The clock device is selected only when Index changes, so the default 0 is never sent
            // to SetClockDevice at creation.
            index.ValueChanged += new EventHandler(index_ValueChanged);

            ctx = container.Context;
            // Dispose removes this handler with a new delegate over the same method and target.
            // Delegates compare equal in that case, so the removal matches this subscription.
            ctx.OnTimeSet += new EventHandler(ctx_OnTimeSet);
        }

        void index_ValueChanged(object sender, EventArgs e)
        {
            midi.SetClockDevice(index.Value);
        }

        /// <summary>
        /// Value written into both the context time and the player's ManualTime in ctx_OnTimeSet.
        /// </summary>
        private float currentTime = 0.0f;
        public void Evaluate()
        {

        }

        public void Dispose()
        {
            ctx.OnTimeSet -= new EventHandler(ctx_OnTimeSet);
        }

        void ctx_OnTimeSet(object sender, EventArgs e)
        {
            // Checked on each time-set event, so toggling Enabled takes effect at the next event
            // rather than immediately.
            if (enabled.Value)
            {
                ctx.CurrentTime = currentTime;

                tl.Player.externalControl = true;
                // The float is read as seconds, for example 2.5f becomes a TimeSpan of 2.5
                // seconds.
                tl.Player.ManualTime = TimeSpan.FromSeconds(currentTime);
                // Invalidate follows the ManualTime assignment, so the player acts on the new
                // time.
                tl.Player.Invalidate();
            }
            else
            {
                // When disabled, only the flag is cleared; ManualTime keeps whatever was last
                // written.
                tl.Player.externalControl = false;
            }
        }
    }

    [AutomatonNode(Name = "Note", Category = "Midi", SystemName = "flt.automaton.midi.note")]
    public class MidiNoteMessageNode : IAutomatonNodeInstance
    {
        private readonly MidiDeviceManager midi;
        private INodeParameter<bool> learn;
        private INodeParameter<int> channel;

        private INodeParameter<int> note;

        private GenericDataSourcePin<float> output;

        public MidiNoteMessageNode(MidiDeviceManager midi)
        {
            this.midi = midi;
            // The subscription lasts from construction until Dispose removes it.
            this.midi.NoteReceived += new EventHandler<MidiNoteMessage>(midi_ControlMessageReceived);
        }

        void midi_ControlMessageReceived(object sender, MidiNoteMessage e)
        {
            // In learn mode, every note message overwrites Channel and Note, so the last message
            // received before Learn is turned off defines the filter.
            if (learn.Value)
            {
                channel.Value = e.Channel;
                note.Value = e.Note;
            }
            else
            {
                // Both the channel and the note number must match. For example, with Channel 1 and
                // Note 60, a note 61 message on channel 1 is ignored.
                if ((channel.Value == e.Channel) && (note.Value == e.Note))
                {
                    // Output changes only on a matching message and holds its last value between
                    // messages.
                    output.Value = e.Value;
                }
            }
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            learn = container.CreateParameter<bool>("Learn", false);
            // Defaults to channel 1 and note 0 until set by hand or learned.
            channel = container.CreateParameter<int>("Channel", 1);
            note = container.CreateParameter<int>("Note", 0);

            // The factory result is cast to the concrete pin type, because the handler writes
            // Value on that class.
            output = (GenericDataSourcePin<float>)container.PinFactory.CreateSource<float>("Output");
        }

        public void Evaluate()
        {

        }

        public void Dispose()
        {
            midi.NoteReceived -= new EventHandler<MidiNoteMessage>(midi_ControlMessageReceived);
        }

    }

    [AutomatonNode(Name = "Control", Category = "Midi", SystemName = "flt.automaton.midi.control")]
    public class MidiControlMessageNode : IAutomatonNodeInstance
    {
        private readonly MidiDeviceManager midi;
        private INodeParameter<bool> learn;
        private INodeParameter<int> channel;

        private INodeParameter<int> control;

        private GenericDataSourcePin<float> output;

        public MidiControlMessageNode(MidiDeviceManager midi)
        {
            this.midi = midi;
            // Same lifecycle as the Note node: subscribed here and removed in Dispose.
            this.midi.ControlMessageReceived += new EventHandler<MidiControlMessage>(midi_ControlMessageReceived);
        }

        void midi_ControlMessageReceived(object sender, MidiControlMessage e)
        {
            if (learn.Value)
            {
                // Learn captures the channel and control number of each incoming control message.
                channel.Value = e.Channel;
                control.Value = e.Control;
            }
            else
            {
                // Only messages matching both the channel and the control number update the
                // output.
                if((channel.Value == e.Channel) && (control.Value == e.Control))
                {
                    output.Value = e.Value;
                }
            }
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            learn = container.CreateParameter<bool>("Learn", false);
            channel = container.CreateParameter<int>("Channel", 1);
            control = container.CreateParameter<int>("Control", 0);

            // The pin is created through PinFactory and cast, as in the Note node.
            output = (GenericDataSourcePin<float>)container.PinFactory.CreateSource<float>("Output");
        }

        public void Evaluate()
        {

        }

        public void Dispose()
        {
            midi.ControlMessageReceived -= new EventHandler<MidiControlMessage>(midi_ControlMessageReceived);
        }

    }

}
