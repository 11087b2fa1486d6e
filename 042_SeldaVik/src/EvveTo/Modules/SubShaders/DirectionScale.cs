using FeralTic.DX11;
using SharpDX;

namespace EvveTo.Modules.SubShaders
{
    /// <summary>
    /// Direction subshader: moves the position away from the origin, by the amount times Scale on each axis.
    /// </summary>
    public class DirectionScale : AbstractSubShader<DirectionScale.DirectionScaleProperties>
    {
        public class DirectionScaleProperties
        {
            public DirectionScaleProperties()
            {
                Scale = new Vector3(1, 1, 1);
            }

            public Vector3 Scale { get; set; }
        }

        public override eSubShaderObjectType SubShaderType
        {
            get { return eSubShaderObjectType.Direction; }
        }

        protected override string ShaderName
        {
            get { return "DirectionScale"; }
        }
    }
}
