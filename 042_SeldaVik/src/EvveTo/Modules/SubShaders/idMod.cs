/*
 * Declares the idMod displacer, whose bag the base class sets as idMod_Modulo and idMod_Strength.
 */
using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Displacer subshader: the vertex index modulo Modulo, scaled by Strength.
    /// </summary>
    public class idMod : AbstractSubShader<idMod.PropertyBag>
    {
        public class PropertyBag
        {
            public PropertyBag()
            {
                // Modulo is an int, so it goes through the base class's int branch; with the
                // default 2, indices 0,1,2,3 give 0,1,0,1 times Strength.
                Modulo = 2;
                Strength = 1f;
            }

            public int Modulo { get; set; }

            public float Strength { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Displacer; }
        }

        protected override string ShaderName
        {
            get { return "idMod"; }
        }
    }
}
