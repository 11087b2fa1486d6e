/*
 * Declares the Gravity subshader, whose one property the base class sets as Gravity_Center.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Direction subshader: moves the position towards Center by the amount.
    /// </summary>
    public class Gravity : AbstractSubShader<Gravity.GravityProperties>
    {
        public class GravityProperties
        {
            public GravityProperties()
            {
                // With the centre at the origin, the default pulls each position towards (0,0,0)
                // by the amount.
                Center = Vector3.Zero;
            }

            public Vector3 Center { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Direction; }
        }

        protected override string ShaderName
        {
            get { return "Gravity"; }
        }
    }
}
