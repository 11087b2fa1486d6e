/*
 * Lets through draw calls whose index lies between MinIndex and MaxIndex.
 */
using SeldaVik.SpreadFlow.Direct3D11;

namespace SeldaVik.SpreadFlow.Direct3D11.Validators
{
    public class IndexInRangeValidator : IDX11ObjectValidator
    {
        DX11RenderSettings settings;

        public bool Enabled
        {
            get;
            set;
        }

        public int MinIndex
        {
            get;
            set;
        }

        public int MaxIndex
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
            // Both bounds are inclusive: Min 2 and Max 4 pass draws 2, 3 and 4, and a Min above
            // Max passes none.
            return   obj.DrawCallIndex >= MinIndex && obj.DrawCallIndex <= MaxIndex;
        }

        public void Reset()
        {

        }
    }
}
