/*
 * Outputs true once every Period evaluations. A counter advances on each Evaluate call while the
 * Period pin is connected.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "FrameBang", Category = "Value", SystemName = "flt.automaton.framebang" )]
    public class FrameBangNode : IAutomatonNodeInstance
    {
        GenericDataSourcePin<bool> output;
        GenericDataSinkPin<int> period;


        int cnt = 0;
        IFlareContext context;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            context = container.Context;
            output = container.CreateSource<bool>( "Output" );
            period = container.CreateSink<int>( "Period" );
        }

        public void Evaluate()
        {
            // While Period is unconnected, neither the output nor the counter changes.
            if( !period.IsConnected ) return;
            // With a period of 3, counts 0, 3 and 6 give true and the others give false. A period
            // of 0 always gives false and skips the modulo, which would throw.
            output.Value = period.Value != 0 && cnt%period.Value == 0;
            cnt++;
        }

        public void Dispose()
        {

        }
    }
}
