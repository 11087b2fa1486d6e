/*
 * Defines the shared noise settings and a node that outputs simplex noise for two float
 * coordinates. Each node owns one SimplexSettings instance and hands it to the container in
 * AssignContainer. Evaluate reads the octaves, frequency and persistence from that same instance
 * on every call.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Nodes.Automaton.Values
{
    public class SimplexSettings
    {
        /// <summary>
        /// These defaults are one octave at frequency 1 with persistence 0.5.
        /// </summary>
        public SimplexSettings()
        {
            Frequency = 1;
            Octaves = 1;
            Persistence = 0.5f;
        }

        public float Frequency { get; set; }
        public int Octaves { get; set; }
        public float Persistence { get; set; }
    }

    [AutomatonNode( Name = "Simplex", Category = "2d", SystemName = "flt.automaton.simplex2" )]
    public class Simplex2dNode : IAutomatonNodeInstance
    {
        /// <summary>
        /// This instance is created with the node and passed to RegisterProperties, and Evaluate
        /// reads from it.
        /// </summary>
        SimplexSettings settings = new SimplexSettings();

        GenericDataSinkPin<float> x;
        GenericDataSinkPin<float> y;

        GenericDataSourcePin<float> output;

        public void AssignContainer( IAutomatonNodeContainer container )
        {
            x = container.CreateSink<float>( "x", 0 );
            y = container.CreateSink<float>( "y", 0 );

            container.RegisterProperties<SimplexSettings>( settings );
            output = container.CreateSource<float>( "Output" );
        }

        public void Evaluate()
        {
            // Arguments go as x, y, octaves, frequency and persistence. The result is cast to
            // float.
            output.Value = (float)Common.Maths.Noise.SimplexNoise.Noise2D( x.Value,y.Value,settings.Octaves,settings.Frequency,settings.Persistence );
        }
        

        public void Dispose()
        {
            
        }

    }
}
