/*
 * Lets a node choose a named sampler state from the render device and bind it to an effect's
 * PresetSampler sampler. CanCreate checks that the shader declares that sampler; Create adds the
 * choice parameter and returns the binding delegate.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;

namespace SeldaVik.Core.DX11.Library
{
    public class PresetSamplerOptionalHandler : IOptionalHandler
    
    {
        readonly private RenderDevice device;
        public PresetSamplerOptionalHandler(RenderDevice device)
        {
            // A null device is rejected here, since both the choice list and the lookup depend on
            // it.
            if (device == null)
                throw new ArgumentNullException("device");

            this.device = device;
            
        }
        public bool CanCreate(FunctionReflection func)
        {
            try
            {
                for (int i = 0; i < func.Description.BoundResources; i++)
                {
                    InputBindingDescription binder;
                    func.GetResourceBindingDescription(i, out binder);
                    if (binder.Name == "PresetSampler" && (binder.Type == ShaderInputType.Sampler))
                        return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        public Func<EffectInstance, bool> Create(ISceneGraphNodeContainer container)
        {
            // The default is LinearWrap, and the offered choices are the device's sampler state
            // keys.
            var preset = container.CreateParameter<string>("Sampler State", "LinearWrap").SetAsChoice(() => device.SamplerStates.StateKeys);
            return
                
                (effect) =>
                    {
                        // The state is looked up by the current value on every call, and the
                        // delegate reports true whatever it finds.
                        effect.SetByName("PresetSampler", device.SamplerStates.GetState(preset.Value));
                        return true;
                    };
        }
    }
}
