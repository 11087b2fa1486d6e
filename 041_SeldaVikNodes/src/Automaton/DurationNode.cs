/*
 * Three automaton nodes that each read one entry from a shared DurationServer and publish it on an
 * "Output" pin. The entry is chosen by the string on a "Track" sink. AssignContainer must run
 * before Evaluate, because it creates both pins that Evaluate uses. Apart from the pins and the
 * injected server, the nodes hold no state, and every Evaluate call asks the server again.
 */
namespace SeldaVik.Nodes.Automaton
{
    using SeldaVik.Graph.Interface;
    using SeldaVik.API;
    using SeldaVik.Core;

    [AutomatonNode(Name = "DurationBang", Category = "Duration", SystemName = "flt.automaton.durationbang")]
    public class DurationBangNode : IAutomatonNodeInstance
    {
        private GenericDataSourcePin<bool> output;
        private GenericDataSinkPin<string> trackid;
        /// <summary>
        /// Supplied through the constructor and never replaced, so all Evaluate calls query the
        /// same server instance.
        /// </summary>
        private readonly DurationServer duration;
      
        public DurationBangNode(DurationServer duration)
        {
            this.duration = duration;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            output = container.CreateSource<bool>("Output");
            // When nothing is connected, the sink's default key "bang" is what gets passed to
            // GetBangData.
            trackid = container.CreateSink<string>("Track", "bang");
        }

        public void Evaluate()
        {
              // The bool is whatever GetBangData returns for the current key, and it overwrites
              // the previous output on every call.
              output.Value = duration.GetBangData(trackid.Value);
        }

        public void Dispose()
        {

        }

    }

    [AutomatonNode(Name = "DurationToggle", Category = "Duration", SystemName = "flt.automaton.durationtoggle")]
    public class DurationToggleNode : IAutomatonNodeInstance
    {
        private GenericDataSourcePin<bool> output;
        private GenericDataSinkPin<string> trackid;
        private readonly DurationServer duration;

        public DurationToggleNode(DurationServer duration)
        {
            this.duration = duration;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            output = container.CreateSource<bool>("Output");
            // The default key here is "color", and it goes to GetSwitchData.
            trackid = container.CreateSink<string>("Track", "color");
        }

        public void Evaluate()
        {
            // Only the latest switch state for the key is copied into the output.
            output.Value = duration.GetSwitchData(trackid.Value);
        }

        public void Dispose()
        {

        }

    }

    [AutomatonNode(Name = "DurationString", Category = "Duration", SystemName = "flt.automaton.durationstring")]
    public class DurationStringNode : IAutomatonNodeInstance
    {
        private GenericDataSourcePin<string> output;
        private GenericDataSinkPin<string> trackid;
        private readonly DurationServer duration;

        public DurationStringNode(DurationServer duration)
        {
            this.duration = duration;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            output = container.CreateSource<string>("Output");
            // The default key here is "flag", and it goes to GetFlagData, which yields a string
            // rather than a bool.
            trackid = container.CreateSink<string>("Track", "flag");
        }

        public void Evaluate()
        {
            output.Value = duration.GetFlagData(trackid.Value);
        }

        public void Dispose()
        {

        }

    }

}
