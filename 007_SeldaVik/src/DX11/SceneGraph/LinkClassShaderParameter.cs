/*
 * Connects an enum node parameter to an effect interface variable, so that the selected class name
 * is bound to that interface slot. SetVariable also fills the enum's choices from the variable's
 * annotations.
 */
using SeldaVik.API;
using SeldaVik.Patches.DX11.Rendering;
using SharpDX;
using SharpDX.Direct3D11;

namespace SeldaVik.DX11.SceneGraph
{
    public class LinkClassShaderParameter:ShaderParameterBase<IEnumParameter,EffectInterfaceVariable>
    {
        public override void Apply()
        {
            // Uses the Instance property, so it must be assigned before this overload is called,
            // as well as SetVariable.
            this.Instance.BindClass(this.Parameter.ValueAsString, EffectVariable.Description.Name);
        }

        public override void SetVariable(EffectVariable variable)
        {
            this.EffectVariable = variable.AsInterface();
            // The choice list comes from the "linkclass" annotation; without that annotation the
            // parameter offers no classes.
            ShaderLinkClassEnum e = new ShaderLinkClassEnum();
            e.Initialize(EffectVariable);
            this.Parameter.SetEnum(e);
        }

        public override void Apply(FeralTic.DX11.EffectInstance instance)
        {
            instance.BindClass(this.Parameter.ValueAsString, EffectVariable.Description.Name);
        }
    }
}
