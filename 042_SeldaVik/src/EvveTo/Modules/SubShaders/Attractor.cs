/*
 * Declares the Attractor displacer, whose bag holds a centre, a radius and a strength that the
 * base class sets as Attractor_Position, Attractor_Radius and Attractor_Strength.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: strength near Position, fading to zero at Radius.
    /// </summary>
    public class Attractor : AbstractSubShader<Attractor.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                Position = Vector3.Zero;
                Radius = 1f;
                Strength = 1f;
            }

            public Vector3 Position { get; set; }

            public float Radius { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            // Must match both the .fxh file name and its function name, since the base class loads
            // and calls the code by it.
            get { return "Attractor"; }
        }
    }
}
