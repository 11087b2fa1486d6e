/*
 * Outputs simplex noise for a Vector3 input on each Evaluate call. It uses the octaves, frequency
 * and persistence from the SimplexSettings instance that AssignContainer hands to the container.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SharpDX;

namespace SeldaVik.Nodes.Automaton.Values
{
    [AutomatonNode( Name = "Simplex", Category = "3d", SubCategory="Vector", SystemName = "flt.automaton.simplex3v" )]
    public class Simplex3dVectorNode : IAutomatonNodeInstance
    {
        SimplexSettings settings = new SimplexSettings();

        GenericDataSinkPin<Vector3> x;

        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            // The pin defaults to Vector3.Zero when nothing drives it.
            x = container.CreateSink<Vector3>( "xyz", Vector3.Zero );

            container.RegisterProperties<SimplexSettings>( settings );
            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            // The vector's components are passed as three coordinates, followed by octaves,
            // frequency and persistence.
            output.Value = (float)Common.Maths.Noise.SimplexNoise.Noise3D( x.Value.X, x.Value.Y, x.Value.Z, settings.Octaves, settings.Frequency, settings.Persistence );
        }
        

        public void Dispose()
        {

        }

    }
}
