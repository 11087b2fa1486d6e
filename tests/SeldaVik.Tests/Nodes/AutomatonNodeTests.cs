/*
 * Runs automaton nodes inside a real AutomatonPatch and reads their outputs through test nodes.
 * PulseSource and FFTSource push values from static fields into linked pins, the node under test
 * reads them, and Probe<T> stores whatever reaches its input in a static field that the asserts
 * read. Each test makes nodes with Make, wires pins by name with Link, sets parameters or
 * context.CurrentTime, and then calls patch.Evaluate once per frame. The source and probe fields
 * are static and carry over between tests, so the tests that use a source set its fields before
 * their first evaluation.
 */
using System;
using System.Linq;
using System.Reflection;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Inputs.Midi;
using SeldaVik.Core.States;
using NAudio.Midi;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Nodes.Automaton;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using Xunit;

namespace SeldaVik.Tests.Nodes
{
    /// <summary>
    /// Each Evaluate copies the static Input and Reset fields into its two bool output pins, which
    /// carry the names the Link calls use.
    /// </summary>
    public class PulseSource : IAutomatonNodeInstance
    {
        public static bool Input, Reset;
        IDataSource<bool> input, reset;
        public void AssignContainer(IAutomatonNodeContainer container) { input = container.CreateSource<bool>("Input"); reset = container.CreateSource<bool>("Reset"); }
        public void Evaluate() { input.Value = Input; reset.Value = Reset; }
        public void Dispose() { }
    }

    public class FFTSource : IAutomatonNodeInstance
    {
        public static FFTState State;
        IDataSource<FFTState> output;
        public void AssignContainer(IAutomatonNodeContainer container) { output = container.CreateSource<FFTState>("Output"); }
        public void Evaluate() { output.Value = State; }
        public void Dispose() { }
    }

    /// <summary>
    /// The static Last belongs to each closed type, so Probe&lt;bool&gt;, Probe&lt;float&gt; and
    /// Probe&lt;FFTState&gt; each keep their own value.
    /// </summary>
    public class Probe<T> : IAutomatonNodeInstance
    {
        public static T Last;
        IDataSink<T> input;
        public void AssignContainer(IAutomatonNodeContainer container) { input = container.CreateSink<T>("Input"); }
        public void Evaluate() { Last = input.Value; }
        public void Dispose() { }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so the patch, context and provider start fresh
    /// each time, while the static source and probe fields do not.
    /// </summary>
    public class AutomatonNodeTests
    {
        // Builds a node with the services it asks for, as the program's container does.
        class Provider : INodeInstanceProvider
        {
            /// <summary>
            /// Stays null until the MIDI test assigns a manager before it makes its node.
            /// </summary>
            public MidiDeviceManager Midi;
            /// <summary>
            /// One server serves every node made in a test, so writes through provider.Duration
            /// reach the node.
            /// </summary>
            public DurationServer Duration = new DurationServer();
            /// <summary>
            /// Takes the first constructor and fills each parameter with the shared Duration server
            /// if its type is DurationServer, and with Midi otherwise. A parameterless constructor
            /// gets an empty argument array.
            /// </summary>
            public object GetInstance(Guid id, Type t) => t.GetConstructors()[0].Invoke(t.GetConstructors()[0].GetParameters().Select(p => p.ParameterType == typeof(DurationServer) ? (object)Duration : Midi).ToArray());
            public object GetInstance(Guid id, Type t, Type s) => GetInstance(id, t);
        }

        readonly Provider provider = new Provider();

        readonly AutomatonPatch patch;
        readonly FlareApplicationContext context;

        public AutomatonNodeTests()
        {
            var logger = new CompositeLogger();
            patch = new AutomatonPatch(new GlobalNodeLister(logger, new INodeLister[0]));
            // The context is kept so that tests can move CurrentTime between evaluations.
            patch.Initialize(context = new FlareApplicationContext(logger, AppMode.Embedded));
        }

        // Nodes of the part come with their own attribute, test nodes with one made here.
        INode Make(Type t, bool always = false)
        {
            // A type without AutomatonNodeAttribute gets a new one named after the type, with a
            // system name prefixed by test.
            var attribute = t.GetCustomAttribute<AutomatonNodeAttribute>() ?? new AutomatonNodeAttribute { Name = t.Name, SystemName = "test." + t.Name };
            // The OR keeps AlwaysRun on if the attribute already had it set; the tests pass true
            // for every probe.
            attribute.AlwaysRun |= always;
            return patch.CreateNode(null, new NodeCreationArgs(t.Name, 0, 0), new NodeInstanceCreationArguments(
                new NodeMetadata(attribute, typeof(AutomatonPatch), new AssemblyTypeNodeBuilder(provider, t))));
        }

        void Link(INode from, string output, INode to, string input)
        {
            // Single throws when no pin, or more than one pin, has the name, so a mistyped pin
            // name fails at wiring time.
            patch.AddLink(null, from.Pins.Single(p => p.Name == output), to.Pins.Single(p => p.Name == input));
        }

        [Fact]
        public void ToggleFlipsOnEachPulseAndResetComesFirst()
        {
            var pulse = Make(typeof(PulseSource));
            var toggle = Make(typeof(ToggleNode));
            var probe = Make(typeof(Probe<bool>), true);
            Link(pulse, "Input", toggle, "Input");
            Link(pulse, "Reset", toggle, "Reset");
            Link(toggle, "Output", probe, "Input");

            // Frame 1: the pulse flips the toggle from false to true. Frame 2, with Input still
            // true, flips it back, so the toggle flips on every frame in which the input is true.
            PulseSource.Input = true; PulseSource.Reset = false;
            patch.Evaluate();
            Assert.True(Probe<bool>.Last);
            patch.Evaluate();
            Assert.False(Probe<bool>.Last);
            // Frame 3 flips it to true again without an assert, so the next frame shows reset
            // clearing a true state.
            patch.Evaluate();
            // Reset with a pulse in the same frame clears, then flips: on.
            PulseSource.Reset = true;
            patch.Evaluate();
            Assert.True(Probe<bool>.Last);
            // Reset is still on and there is no pulse, so the state is cleared and not flipped:
            // false.
            PulseSource.Input = false;
            patch.Evaluate();
            Assert.False(Probe<bool>.Last);
        }

        [Fact]
        public void FFTScaleRaisesToThePowerThenScalesAndFollowsTheInputLength()
        {
            var source = Make(typeof(FFTSource));
            var scale = Make(typeof(FFTScaleNode));
            var probe = Make(typeof(Probe<FFTState>), true);
            Link(source, "Output", scale, "fft");
            Link(scale, "fft out", probe, "Input");
            ((Node)scale).NodeContainer.SetParameter("Scale", "0.5");
            ((Node)scale).NodeContainer.SetParameter("Power", "2");

            // With Power 2 and Scale 0.5: 2 squared is 4, times 0.5 gives 2; 3 squared is 9, times
            // 0.5 gives 4.5.
            FFTSource.State = new FFTState { Data = new[] { 2f, 3f } };
            patch.Evaluate();
            Assert.Equal(new[] { 2f, 4.5f }, Probe<FFTState>.Last.Data);

            // Three bins in give three bins out: 0.5, 2 and 8.
            FFTSource.State = new FFTState { Data = new[] { 1f, 2f, 4f } };
            patch.Evaluate();
            Assert.Equal(new[] { 0.5f, 2f, 8f }, Probe<FFTState>.Last.Data);

            // A null state passes through as null rather than as an empty state.
            FFTSource.State = null;
            patch.Evaluate();
            Assert.Null(Probe<FFTState>.Last);
        }

        [Fact]
        public void BoolOpAppliesTheOperatorChosenByItsSavedIndex()
        {
            var pulse = Make(typeof(PulseSource));
            var op = Make(typeof(BoolOpNode));
            var probe = Make(typeof(Probe<bool>), true);
            Link(pulse, "Input", op, "Input 1");
            Link(pulse, "Reset", op, "Input 2");
            Link(op, "Output", probe, "Input");
            // Operator is an enum parameter, and its default shows as And, so true And false gives
            // false.
            var mode = (IEnumParameter)((Node)op).NodeContainer.GetParameter("Operator");

            PulseSource.Input = true; PulseSource.Reset = false;
            patch.Evaluate();
            Assert.Equal("And", mode.ValueAsString);
            Assert.False(Probe<bool>.Last);

            // The saved form is the index: 3 reads back as Xor and persists as 3, and true Xor
            // false gives true.
            mode.SetValueAsString("3");
            patch.Evaluate();
            Assert.Equal("Xor", mode.ValueAsString);
            Assert.Equal("3", mode.Persist);
            Assert.True(Probe<bool>.Last);
        }

        [Fact]
        public void DurationCurveReadsItsTrackFromTheSharedServerAndMapsIt()
        {
            var curve = Make(typeof(DurationCurveNode));
            var probe = Make(typeof(Probe<float>), true);
            Link(curve, "Output", probe, "Input");
            ((Node)curve).NodeContainer.SetParameter("Max Out", "10");

            // The node reads the track named curve from the shared server. With Max Out 10, 0.25
            // comes out as 2.5 and 1.4 clamps to 10, which fits an In range of 0 to 1 mapped onto
            // 0 to 10.
            provider.Duration.SetData("curve", 0.25f);
            patch.Evaluate();
            Assert.Equal(2.5f, Probe<float>.Last);
            // Past the In range it clamps; another kind of value on the track reads as none.
            provider.Duration.SetData("curve", 1.4f);
            patch.Evaluate();
            Assert.Equal(10f, Probe<float>.Last);
            provider.Duration.SetData("curve", "flag");
            patch.Evaluate();
            Assert.Equal(0f, Probe<float>.Last);
        }

        [Fact]
        public void LinearFilterFFTRampsEachBinOverTheDelayAndRestartsOnANewBinCount()
        {
            var source = Make(typeof(FFTSource));
            var filter = Make(typeof(LinearFilterFFTNode));
            var probe = Make(typeof(Probe<FFTState>), true);
            Link(source, "Output", filter, "Input");
            Link(filter, "Output", probe, "Input");

            // The frame at time 0 with two zero bins starts each bin at zero.
            context.CurrentTime = 0;
            FFTSource.State = new FFTState { Data = new[] { 0f, 0f } };
            patch.Evaluate();
            Assert.Equal(new[] { 0f, 0f }, Probe<FFTState>.Last.Data);
            // Half a second later the target is 2 and 4 and each bin is halfway there, at 1 and 2,
            // so the ramp takes one second here.
            context.CurrentTime = 0.5f;
            FFTSource.State = new FFTState { Data = new[] { 2f, 4f } };
            patch.Evaluate();
            Assert.Equal(new[] { 1f, 2f }, Probe<FFTState>.Last.Data);
            // At time 1 the ramp is complete and the output equals the input.
            context.CurrentTime = 1;
            patch.Evaluate();
            Assert.Equal(new[] { 2f, 4f }, Probe<FFTState>.Last.Data);
            // A new bin count seeds new filters and gives zeros for that frame.
            FFTSource.State = new FFTState { Data = new[] { 5f, 5f, 5f } };
            patch.Evaluate();
            Assert.Equal(new[] { 0f, 0f, 0f }, Probe<FFTState>.Last.Data);
        }

        [Fact]
        public void LinearFilterFFTTurnedBackOnLeavesTheInputDataAlone()
        {
            var source = Make(typeof(FFTSource));
            var filter = Make(typeof(LinearFilterFFTNode));
            var probe = Make(typeof(Probe<FFTState>), true);
            Link(source, "Output", filter, "Input");
            Link(filter, "Output", probe, "Input");
            var parameters = ((Node)filter).NodeContainer;

            context.CurrentTime = 0;
            FFTSource.State = new FFTState { Data = new[] { 0f, 0f } };
            patch.Evaluate();
            // While Enabled is 0, the frame with 2 and 4 is evaluated, still at time 0.
            parameters.SetParameter("Enabled", "0");
            FFTSource.State = new FFTState { Data = new[] { 2f, 4f } };
            patch.Evaluate();
            parameters.SetParameter("Enabled", "1");
            context.CurrentTime = 0.5f;
            patch.Evaluate();
            // Back on at 0.5, the bins are halfway from 0 to 2 and 4, as in the ramp test.
            Assert.Equal(new[] { 1f, 2f }, Probe<FFTState>.Last.Data);
            // The source's array still holds 2 and 4, so the filter put its ramped values
            // somewhere other than the input data.
            Assert.Equal(new[] { 2f, 4f }, FFTSource.State.Data);
        }

        [Fact]
        public void GateStaysOpenForItsOpenTimeLateInTheRun()
        {
            var pulse = Make(typeof(PulseSource));
            var gate = Make(typeof(GateNode));
            var probe = Make(typeof(Probe<bool>), true);
            Link(pulse, "Input", gate, "Input");
            Link(gate, "Output", probe, "Input");

            // The pulse comes at time 100. The gate is still open half a second after it and shut
            // one and a half seconds after, so its open time is counted from the pulse.
            context.CurrentTime = 100;
            PulseSource.Input = true; PulseSource.Reset = false;
            patch.Evaluate();
            PulseSource.Input = false;
            context.CurrentTime = 100.5f;
            patch.Evaluate();
            Assert.True(Probe<bool>.Last);
            context.CurrentTime = 101.5f;
            patch.Evaluate();
            Assert.False(Probe<bool>.Last);
        }

        [Fact]
        public void OneEuroFilterHoldsItsOutputWhenNoTimePasses()
        {
            var filter = Make(typeof(OneEuroFilterNode));
            var probe = Make(typeof(Probe<float>), true);
            Link(filter, "Output", probe, "Input");

            // Two frames at the same time give no elapsed time; with nothing linked, the output
            // stays 0.
            context.CurrentTime = 1;
            patch.Evaluate();
            patch.Evaluate();
            Assert.Equal(0f, Probe<float>.Last);
        }

        [Fact]
        public void MidiControlFollowsItsControllerAndLearnsTheNextOne()
        {
            // The device count is static, so it is saved here and restored in finally for the
            // other tests.
            var devices = MidiIn.NumberOfDevices;
            MidiIn.NumberOfDevices = 1;
            try
            {
                // Midi is assigned before the node is made, so the node's constructor receives
                // this manager.
                using (var midi = provider.Midi = new MidiDeviceManager())
                {
                    var control = Make(typeof(MidiControlMessageNode));
                    var probe = Make(typeof(Probe<float>), true);
                    Link(control, "Output", probe, "Input");
                    var parameters = ((Node)control).NodeContainer;
                    parameters.SetParameter("Channel", "2");
                    parameters.SetParameter("Control", "7");
                    // With the count set to 1, exactly one device is opened.
                    var device = MidiIn.Opened.Single();

                    // The message is packed as status 0xB1, controller 7, value 127: a control
                    // change on channel 2 (low nibble 1, plus one), and 127 comes out as 1.
                    device.Receive(0xB1 | 7 << 8 | 127 << 16, 0);
                    patch.Evaluate();
                    Assert.Equal(1f, Probe<float>.Last);

                    // Another controller, a note on the same numbers, and a learnt message pass by.
                    device.Receive(0xB1 | 8 << 8 | 0 << 16, 0);
                    device.Receive(0x91 | 7 << 8 | 0 << 16, 0);
                    parameters.SetParameter("Learn", "1");
                    // Status 0xB4 means channel 5, with controller 9. Because it arrives while
                    // Learn is on, it sets Channel and Control.
                    device.Receive(0xB4 | 9 << 8 | 0 << 16, 0);
                    patch.Evaluate();
                    // Neither the ignored messages nor the learnt message's value 0 change the
                    // output in this frame.
                    Assert.Equal(1f, Probe<float>.Last);
                    Assert.Equal(5, ((INodeParameter<int>)parameters.GetParameter("Channel")).Value);
                    Assert.Equal(9, ((INodeParameter<int>)parameters.GetParameter("Control")).Value);
                }
                // Disposing the manager leaves no device opened.
                Assert.Empty(MidiIn.Opened);
            }
            finally
            {
                MidiIn.NumberOfDevices = devices;
            }
        }
    }
}
