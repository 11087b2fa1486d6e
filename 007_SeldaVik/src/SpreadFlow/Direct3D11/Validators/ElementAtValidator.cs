/*
 * Lets through only the draw call whose index equals Index; with Index 2, only the third draw is
 * made.
 */
using SeldaVik.SpreadFlow.Direct3D11;
using System;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class ElementAtValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public int Index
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
            return obj.DrawCallIndex == Index;
        }

        public void Reset()
        {

        }
    }
}
