/*
 * Declares the Operator subshader, whose two factors the base class sets as Operator_Multiply and
 * Operator_Add.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Operator subshader: scales and offsets the displacement amount.
    /// </summary>
    public class Operator : AbstractSubShader<Operator.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // Multiply 1 and Add 0 leave the default operator neutral: an amount of 0.4 stays
                // 0.4.
                Multiply = 1f;
                Add = 0f;
            }

            public float Multiply { get; set; }

            public float Add { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Operator; }
        }

        protected override string ShaderName
        {
            get { return "Operator"; }
        }
    }
}
