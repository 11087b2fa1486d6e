/*
 * Lets a draw through when the boolean selection spread is true at that draw's index.
 */
using SeldaVik.Core.Collections;
using SeldaVik.SpreadFlow.Direct3D11;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class BooleanSelectionValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public ISpreadReader<bool> Selection
        {
            get;
            set;
        }

        public void SetGlobalSettings(DX11RenderSettings settings)
        {
            this.settings = settings;
        }

        public bool Validate(DX11ObjectRenderSettings obj)
        {
            // Selection must be set before validating; the draw call index is used directly as the
            // spread index.
            return Selection[obj.DrawCallIndex];
        }

        public void Reset()
        {

        }
    }
}
