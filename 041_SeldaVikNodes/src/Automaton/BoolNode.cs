/*
 * Outputs a constant bool. The "Value" parameter, which starts as false, is copied to the Output
 * pin on each Evaluate call.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "Bool", Category = "Value", SystemName = "flt.automaton.bool" )]
    public class BoolNode : IAutomatonNodeInstance
    {
        INodeParameter<bool> b;

        GenericDataSourcePin<bool> output;

        
        public void AssignContainer( IAutomatonNodeContainer container )
        {
            b = container.CreateParameter<bool>( "Value", false );
            
            output = container.CreateSource<bool>( "Output" );
        }

        public void Evaluate()
        {
            // The parameter is read on every call, not cached, so the output carries whatever
            // value the parameter holds at that moment.
            output.Value = b.Value;
        }


        public void Dispose()
        {
            
        }

    }
}
