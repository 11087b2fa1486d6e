/*
 * Node functions that return EffectLayerDelegate values for building effect chains. DryWet and
 * Strength bracket the commands of their parent layers between push and pop commands, so the
 * parents run inside a dry/wet or strength scope. Group applies several parent spreads one after
 * another. The returned delegates read the instance's fields when invoked rather than when
 * created, so calling a node function again changes what earlier delegates record.
 */
using SharpDX;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;

using SeldaVik.Graphics.Direct3D11.Compositing;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class EffectDryWetLayer
    {
        /// <summary>
        /// Shared by DryWet and Strength on the same instance; whichever was called last decides
        /// these fields.
        /// </summary>
        private Spread<EffectLayerDelegate> parentLayers;
        /// <summary>
        /// Also holds the strength amount when Strength is the method called.
        /// </summary>
        private float dryWet;
        private OpacityOperationMode mode;

        [Metadata("flt.library.graphics.direct3d11.layers.drywet", "DryWet", "Direct3D11", SubCategory = "EffectGroup", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate DryWet(Spread<EffectLayerDelegate> parentLayers,
            [Default(1.0f)] float dryWet, [Default(OpacityOperationMode.Multiply)] OpacityOperationMode mode)
        {
            this.dryWet = dryWet;
            this.mode = mode;
            this.parentLayers = parentLayers;
            // Returns a delegate bound to this instance, so later calls that change the fields
            // affect it too.
            return ApplyDryWet;
        }

        [Metadata("flt.library.graphics.direct3d11.layers.strength", "Strength", "Direct3D11", SubCategory = "EffectGroup", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Strength(Spread<EffectLayerDelegate> parentLayers,
            [Default(1.0f)] float strength, [Default(OpacityOperationMode.Multiply)] OpacityOperationMode mode)
        {
            this.dryWet = strength;
            this.mode = mode;
            this.parentLayers = parentLayers;
            return ApplyStrength;
        }

        private void ApplyDryWet(IEffectLayerContext layerContext)
        {
            // With no parent layers nothing is recorded, not even the push and pop pair.
            if (parentLayers != null)
            {
                // The push is recorded before the parents' commands and the pop after them, so the
                // scope encloses exactly those commands; the lambdas read dryWet and mode from the
                // instance when the command executes.
                layerContext.AttachCommand((ctx) => ctx.PushDryWet(dryWet, mode));
                parentLayers.ApplyAll(layerContext);
                layerContext.AttachCommand((ctx) => ctx.PopDryWet());
            }
        }

        private void ApplyStrength(IEffectLayerContext layerContext)
        {
            if (parentLayers != null)
            {
                // Same bracketing as ApplyDryWet, using the strength push and pop commands with
                // the value stored in dryWet.
                layerContext.AttachCommand((ctx) => ctx.PushStrength(dryWet, mode));
                parentLayers.ApplyAll(layerContext);
                layerContext.AttachCommand((ctx) => ctx.PopStrength());
            }
        }
    }

    [ServiceImporter]
    public class EffectGroupLayer
    {
        /// <summary>
        /// One spread per Group argument; any element may be null.
        /// </summary>
        private Spread<EffectLayerDelegate>[] parentLayers;

        [Metadata("flt.library.graphics.direct3d11.layers.effectgroup", "EffectGroup", "Direct3D11", SubCategory = "EffectUnit", Author = "daldetro", HeaderKey = "layers")]
        [Operator(false)]
        public EffectLayerDelegate Group(params Spread<EffectLayerDelegate>[] parentLayers)
        {
            this.parentLayers = parentLayers;
            return Apply;
        }
        private void Apply(IEffectLayerContext layerContext)
        {
            // Spreads are applied in argument order, so their commands are recorded in that order;
            // null spreads are skipped.
            for (int i = 0; i < parentLayers.Length; i++)
            {
                if (parentLayers[i] != null)
                    parentLayers[i].ApplyAll(layerContext);
            }
        }
    }
}
