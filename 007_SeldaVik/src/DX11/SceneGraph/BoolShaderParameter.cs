/*
 * Binds a boolean node parameter to an effect scalar variable. SetVariable must run before either
 * Apply, because both read EffectVariable. The overload with no argument writes to the bound
 * variable, while the other writes to the given instance by the variable's name.
 */
using SeldaVik.API;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public class BoolShaderParameter: ShaderParameterBase<INodeParameter<bool>,EffectScalarVariable>
    {
        public override void Apply()
        {
            this.EffectVariable.Set(Parameter.Value);
        }

        public override void SetVariable(EffectVariable variable)
        {
            this.EffectVariable = variable.AsScalar();
        }

        public override void Apply(FeralTic.DX11.EffectInstance instance)
        {
            instance.SetByName(this.EffectVariable.Description.Name, Parameter.Value);
        }
    }
}
