/*
 * Binds a Vector4 node parameter to an effect vector variable. SetVariable must run before either
 * Apply. Apply() sets the value through the bound variable, while the instance overload sets it by
 * name on the given instance.
 */
using SeldaVik.API;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public class Vector4ShaderParameter:ShaderParameterBase<INodeParameter<Vector4>,EffectVectorVariable>
    {
        public override void Apply()
        {
            this.EffectVariable.Set<Vector4>(Parameter.Value);
        }

        public override void SetVariable(EffectVariable variable)
        {
            this.EffectVariable = variable.AsVector();
        }

        public override void Apply(FeralTic.DX11.EffectInstance instance)
        {
            instance.SetByName(this.EffectVariable.Description.Name, Parameter.Value);
        }
    }
}
