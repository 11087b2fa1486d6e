/*
 * Turns a bool input into a float output on each Evaluate call, using the sink and source pins
 * that AssignContainer creates on the container.
 */
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "AsValue", Category = "Value", SystemName = "flt.automaton.asvalue" )]
    public class AsValueNode : IAutomatonNodeInstance
    {
        GenericDataSourcePin<float> output;
        GenericDataSinkPin<bool> input;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            input = container.CreateSink<bool>( "Input" );
            output = container.CreateSource<float>( "Output" );
        }
        public void Evaluate()
        {
            // The conditional yields the int 1 or 0, which converts to 1f or 0f on assignment.
            output.Value = input.Value ? 1:0;
        }

        public void Dispose()
        {
            
        }
    }
}
