using SeldaVik.API;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Binds a color node parameter to a float4 shader variable.
    /// </summary>
    public class Color4ShaderParameter : ShaderParameterBase<INodeParameter<Color4>, EffectVectorVariable>
    {
        public override void Apply()
        {
            EffectVariable.Set(Parameter.Value);
        }

        public override void SetVariable(EffectVariable variable)
        {
            EffectVariable = variable.AsVector();
        }

        public override void Apply(EffectInstance instance)
        {
            // Sets by the bound variable's name on another instance, so that instance must declare
            // the same name.
            instance.SetByName(this.EffectVariable.Description.Name, Parameter.Value);
        }
    }
}
