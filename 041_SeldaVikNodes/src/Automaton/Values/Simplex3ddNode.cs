/*
 * Outputs simplex noise for three float coordinate pins on each Evaluate call. AssignContainer
 * creates the pins, each defaulting to 0, and hands the node's SimplexSettings instance to the
 * container. The noise call reads that instance on every evaluation.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton.Values
{
    [AutomatonNode( Name = "Simplex", Category = "3d", SystemName = "flt.automaton.simplex3" )]
    public class Simplex3ddNode : IAutomatonNodeInstance
    {
        SimplexSettings settings = new SimplexSettings();

        GenericDataSinkPin<float> x;
        GenericDataSinkPin<float> y;
        GenericDataSinkPin<float> z;

        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            x = container.CreateSink<float>( "x", 0 );
            y = container.CreateSink<float>( "y", 0 );
            z = container.CreateSink<float>( "z", 0 );

            container.RegisterProperties<SimplexSettings>( settings );
            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            // The result is cast to float before it is assigned.
            output.Value = (float)Common.Maths.Noise.SimplexNoise.Noise3D( x.Value, y.Value,z.Value, settings.Octaves, settings.Frequency, settings.Persistence );
        }
        
        public void Dispose()
        {

        }

    }
}
