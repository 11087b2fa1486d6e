/*
 * Outputs simplex noise for a Vector2 input on each Evaluate call. It uses the same
 * SimplexSettings instance that AssignContainer hands to the container.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SharpDX;

namespace SeldaVik.Nodes.Automaton.Values
{
    [AutomatonNode( Name = "Simplex", Category = "2d", SubCategory="Vector", SystemName = "flt.automaton.simplex2v" )]
    public class Simplex2dVectorNode : IAutomatonNodeInstance
    {
        SimplexSettings settings = new SimplexSettings();

        GenericDataSinkPin<Vector2> x;

        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            // The pin defaults to Vector2.Zero when nothing drives it.
            x = container.CreateSink<Vector2>( "xy", Vector2.Zero );

            container.RegisterProperties<SimplexSettings>( settings );
            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            // The vector's X and Y take the place of the separate coordinate pins.
            output.Value = (float)Common.Maths.Noise.SimplexNoise.Noise2D( x.Value.X, x.Value.Y, settings.Octaves, settings.Frequency, settings.Persistence );
        }


        public void Dispose()
        {

        }

    }
}
