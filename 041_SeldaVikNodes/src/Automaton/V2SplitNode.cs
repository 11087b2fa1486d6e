/*
 * Splits a SharpDX Vector2 input into two float outputs. On each Evaluate call its X and Y
 * components are copied to the matching source pins.
 */
using SeldaVik.Graph.Interface;
using SharpDX;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode( Name = "Vector", Category = "2d", SubCategory="Split",  SystemName = "flt.automaton.2dsplit" )]
    public class V2SplitNode : IAutomatonNodeInstance
    {
        GenericDataSinkPin<Vector2> input;

        GenericDataSourcePin<float> x;
        GenericDataSourcePin<float> y;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            input = container.CreateSink<Vector2>( "Input" );
            
            x = container.CreateSource<float>( "X" );
            y = container.CreateSource<float>( "Y" );
        }
        public void Evaluate()
        {
            // The input is read once into a local copy, so both outputs come from the same value.
            Vector2 val = input.Value;
            x.Value = val.X;
            y.Value = val.Y;
        }

        public void Dispose()
        {
            
        }
    }
}
