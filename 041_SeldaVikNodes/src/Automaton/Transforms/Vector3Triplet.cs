/*
 * A helper that adds three float sink pins to a node's container and exposes their current values
 * as components or as a SharpDX Vector3.
 */
using SeldaVik.Graph.Interface;
using SharpDX;


namespace SeldaVik.Nodes.Automaton.Transforms
{
    public class Vector3Triplet
    {
        GenericDataSinkPin<float> xin;
        GenericDataSinkPin<float> yin;
        GenericDataSinkPin<float> zin;

        /// <summary>
        /// Uses the pin names X, Y and Z.
        /// </summary>
        public Vector3Triplet( IAutomatonNodeContainer container ) :
            this( container, "X", "Y", "Z" )
        {
            
        }
        /// <summary>
        /// Every pin defaults to 0. The names must suit the container, since three sinks are
        /// created on it in X, Y, Z order.
        /// </summary>
        public Vector3Triplet( IAutomatonNodeContainer container, string xname, string yname, string zname )
        {
            xin = container.CreateSink<float>( xname, 0 );
            yin = container.CreateSink<float>( yname, 0 );
            zin = container.CreateSink<float>( zname, 0 );
        }

        public float X { get { return xin.Value; } }
        public float Y { get { return yin.Value; } }
        public float Z { get { return zin.Value; } }

        /// <summary>
        /// Builds a new Vector3 from the live pin values on each access; nothing is cached.
        /// </summary>
        public Vector3 Vector { get { return new Vector3( xin.Value, yin.Value, zin.Value ); } }

    }
}
