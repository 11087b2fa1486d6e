/*
 * Reads a value from a named curve track of the injected DurationServer. It passes that value and
 * four sink values, an input range and an output range, to ValueMap.MapClamp, and sends the result
 * to Output on each Evaluate call. The track name and all four range values are pins, so other
 * nodes can drive them.
 */
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "DurationCurve", Category = "Duration", SystemName = "flt.automaton.durationcurve" )]
    public class DurationCurveNode : IAutomatonNodeInstance
    {
        GenericDataSourcePin<float> output;

        GenericDataSinkPin<string> trackid;

        GenericDataSinkPin<float> pminin;
        GenericDataSinkPin<float> pmaxin;

        GenericDataSinkPin<float> pminout;
        GenericDataSinkPin<float> pmaxout;

        /// <summary>
        /// Supplied through the constructor, not the container, so the node cannot be built without
        /// a DurationServer.
        /// </summary>
        private readonly DurationServer duration;


        public DurationCurveNode( DurationServer duration )
        {
            this.duration = duration;
        }


        public void AssignContainer( IAutomatonNodeContainer container )
        {
            output = container.CreateSource<float>( "Output" );

            // The track name defaults to "curve" when no pin is connected to it.
            trackid = container.CreateSink<string>( "Track", "curve" );

            pminin = container.CreateSink<float>( "Min In", 0 );
            pmaxin = container.CreateSink<float>( "Max In", 1f );

            pminout = container.CreateSink<float>( "Min Out", 0 );
            pmaxout = container.CreateSink<float>( "Max Out", 1f );
        }

        public void Evaluate()
        {
            float val = duration.GetCurveData( trackid.Value );
            // With the default ranges of 0 to 1 on both sides, the call receives the range values
            // (0, 1, 0, 1).
            output.Value = ValueMap.MapClamp( val, pminin.Value, pmaxin.Value, pminout.Value, pmaxout.Value );
        }


        public void Dispose()
        {
            
        }

    }
}
