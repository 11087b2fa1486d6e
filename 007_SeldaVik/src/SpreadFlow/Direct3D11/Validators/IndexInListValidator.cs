/*
 * Lets through draw calls whose index appears in the Index list.
 */
using SeldaVik.SpreadFlow.Direct3D11;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class IndexInListValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public List<int> Index
        {
            get;
            set;
        }

        public void SetGlobalSettings(DX11RenderSettings settings)
        {
            this.settings = settings;
            // Index is replaced by an empty list here, so indices have to be added after
            // SetGlobalSettings; while the list is empty every draw is rejected.
            Index = new List<int>();
        }

        public bool Validate(DX11ObjectRenderSettings obj)
        {
            return Index.Contains(obj.DrawCallIndex);
        }

        public void Reset()
        {

        }
    }
}
