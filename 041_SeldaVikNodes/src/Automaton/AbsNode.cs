/*
 * Outputs the absolute value of a float input. AssignContainer creates the output and input pins
 * on the container, and each Evaluate call recomputes the output from the current input.
 */
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name="Abs", Category="Value", SystemName="flt.automaton.abs" )]
    public class AbsNode : IAutomatonNodeInstance
    {
        GenericDataSinkPin<float> input;
        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            output = container.CreateSource<float>( "Output" );
            input = container.CreateSink<float>( "Input" );
        }
        public void Evaluate()
        {
            // Values not above zero are negated, so -2.5 gives 2.5 and 3 stays 3.
            output.Value = input.Value > 0 ? input.Value : -input.Value;
        }


        public void Dispose()
        {
            
        }
    }
}
