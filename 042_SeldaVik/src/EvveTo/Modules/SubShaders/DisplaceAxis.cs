/*
 * Declares the DisplaceAxis displacer, whose axis and strength the base class sets as
 * DisplaceAxis_Axis and DisplaceAxis_Strength.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: the position projected on the axis, scaled by Strength.
    /// </summary>
    public class DisplaceAxis : AbstractSubShader<DisplaceAxis.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // The default +Y axis with Strength 1 makes the amount the position's Y: a vertex
                // at (2,3,5) gives 3.
                Axis = new Vector3(0, 1, 0);
                Strength = 1f;
            }

            public Vector3 Axis { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "DisplaceAxis"; }
        }
    }
}
