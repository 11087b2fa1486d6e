/*
 * Lets an effect item contribute to a layer. It first runs any parent layer delegates on the
 * context, then registers its unit only while Enabled is set.
 */
using SeldaVik.Core.Collections;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class EffectUnitItem
    {
        public bool Enabled;
        private IEffectUnit unit;

        public Spread<EffectLayerDelegate> parents;
        public EffectUnitItem(IEffectUnit unit)
        {
            this.unit = unit;
        }

        public void Apply(IEffectLayerContext context)
        {
            if (this.parents != null)
                EffectLayerExtensionMethods.ApplyAll(this.parents, context);
            if (this.Enabled)
                context.Register(unit);
        }
    }
}
