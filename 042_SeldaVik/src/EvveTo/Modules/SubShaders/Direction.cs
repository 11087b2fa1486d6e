/*
 * Declares the Direction subshader, whose single property the base class sets on the effect as
 * Direction_Direction.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Direction subshader: moves the position along Direction by the amount.
    /// </summary>
    public class Direction : AbstractSubShader<Direction.DirectionProperties>
    {
        public class DirectionProperties
        {
            public DirectionProperties()
            {
                // Defaults to the +Y unit vector, so a node left unset moves positions straight up
                // by the amount.
                Direction = new Vector3(0, 1, 0);
            }

            public Vector3 Direction { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Direction; }
        }

        protected override string ShaderName
        {
            get { return "Direction"; }
        }
    }
}
