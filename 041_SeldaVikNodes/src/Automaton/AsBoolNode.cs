/*
 * Turns a float input into a bool output by comparing it with a fixed threshold on each Evaluate
 * call, using pins that AssignContainer creates.
 */
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "AsBool", Category = "Value", SystemName = "flt.automaton.asbool" )]
    public class AsBoolNode : IAutomatonNodeInstance
    {
        GenericDataSinkPin<float> input;
        GenericDataSourcePin<bool> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            output = container.CreateSource<bool>( "Output" );
            input = container.CreateSink<float>( "Input" );
        }
        public void Evaluate() 
        {
            // The threshold is inclusive: 0.5 gives true, 0.49 gives false, and any negative input
            // gives false.
            output.Value = input.Value >= 0.5f;
        }


        public void Dispose()
        {

        }
    }
}
