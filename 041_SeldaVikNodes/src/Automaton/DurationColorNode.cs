using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SharpDX;

namespace SeldaVik.Nodes.Automaton
{
    /// <summary>
    /// accesses the duration data on a track
    /// </summary>
    [AutomatonNode(Name = "DurationColor", Category = "Duration", SystemName = "flt.automaton.durationcolor")]
    public class DurationColorNode : IAutomatonNodeInstance
    {
        private GenericDataSourcePin<Color4> output;
        private GenericDataSinkPin<string> trackid;

        private readonly DurationServer duration;
        /// <summary>
        /// The duration server is passed in through the constructor, and every colour lookup goes
        /// through it.
        /// </summary>
        public DurationColorNode(DurationServer duration)
        {
            this.duration = duration;
        }

        /// <summary>
        /// this method is called by the containging node (wich is added to the graph)
        /// </summary>
        /// <param name="container">the hosting node</param>
        public void AssignContainer(IAutomatonNodeContainer container)
        {
            output = container.CreateSource<Color4>("Output");
            // The Track sink defaults to "color", so an unconnected pin still selects that track.
            trackid = container.CreateSink<string>("Track", "color");
        }

        /// <summary>
        /// this function is called periodically by the pipeline (executer)
        /// </summary>
        public void Evaluate()
        {
            // Reads the colour for the track named by the Track pin on every evaluation; nothing
            // is cached, so a changed track id takes effect on the next frame.
            output.Value = duration.GetColorData(trackid.Value);
        }

        /// <summary>
        /// called at destruction time
        /// </summary>
        public void Dispose()
        {

        }
    }





}
