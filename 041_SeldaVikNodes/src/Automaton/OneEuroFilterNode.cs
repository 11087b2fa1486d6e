using SeldaVik.API;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Core.Presets;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "OneEuro", Category = "Value", SystemName = "flt.automaton.oneeurofilter" )]
    public class OneEuroFilterNode : IAutomatonNodeInstance
    {
        IAutomatonNodeContainer container;

        GenericDataSinkPin<bool> reset;
        GenericDataSinkPin<float> rate;

        GenericDataSinkPin<float> input;
        GenericDataSourcePin<float> output;

        OneEuroFilterParameters filterParams;
        OneEuroFilter filter;

        float lasttime;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            this.container = container;

            input = container.CreateSink<float>("Input");

            reset = container.CreateSink<bool>("Reset");
            filterParams = new OneEuroFilterParameters( container );
            rate = container.CreateSink<float>( "Rate", 1f );

            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            // Measures the time elapsed since the previous evaluation. On the first call lasttime
            // is 0, so this is the absolute current time.
            float time = container.Context.CurrentTime - lasttime;
            // The frame rate is the inverse of the elapsed time. For example, 0.02 s gives 50. A
            // zero delta gives infinity, so that frame is skipped below.
            float frame = 1.0f / (float)time;
            
            // The filter is rebuilt on the first call and whenever Reset is true. While Reset
            // stays true, it is rebuilt every frame and so keeps no history.
            if( filter == null || reset.Value )
            {
                filter = new OneEuroFilter( filterParams.Properties );
                // This value is overwritten by the filtered result unless no time has elapsed.
                output.Value = input.Value;
            }

            if( time == 0 )
                return;

            // The rate pin scales the frequency passed to the filter, with a default of 1.
            output.Value = (float)filter.Filter( input.Value, frame * rate.Value );
            // Stored after filtering, so the next delta covers exactly one evaluation.
            lasttime = container.Context.CurrentTime;
        }


        public void Dispose()
        {
            
        }
    }
}
