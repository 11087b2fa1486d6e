/*
 * Lets through only the draw call whose index equals the current frame's viewport index, so each
 * viewport draws one slice.
 */
using SeldaVik.SpreadFlow.Direct3D11;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class ViewportIndexValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public ViewportIndexValidator(bool enabled)
        {
            this.Enabled = enabled;
        }

        public void SetGlobalSettings(DX11RenderSettings settings)
        {
            this.settings = settings;
        }

        public bool Validate(DX11ObjectRenderSettings obj)
        {
            // settings comes from SetGlobalSettings, which has to run before Validate.
            return settings.ViewportIndex == obj.DrawCallIndex;
        }

        public void Reset()
        {
            
        }
    }
}
