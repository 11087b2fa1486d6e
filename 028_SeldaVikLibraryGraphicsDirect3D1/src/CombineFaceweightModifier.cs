/*
 * Blends two per-face weight channels of GPU geometry into a third on the compute stage. This
 * copies its inputs into fields and returns a delegate bound to this instance. When the pipeline
 * invokes that delegate, it uploads the blend amount, binds the two source weight buffers and the
 * target buffer, dispatches one pass over the faces, unbinds them, and then runs the parent
 * modifiers. The delegate reads the fields when it is invoked, so a later call to This changes
 * what an already returned delegate does.
 */
using System;

using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CombineFaceweightModifier
    {
        Direct3D11GraphicsDevice graphicsDevice;
        WeightShaders weightShaders;
        DynamicConstantBuffer cbamount;
        int source1;
        int source2;
        int targetChannel;
        float amount;
        bool enabled;

        /// <summary>
        /// Modifiers applied after this one's own pass, or on their own when the blend is disabled.
        /// </summary>
        Spread<GeometryModifierDelegate> parentModifiers;

        public CombineFaceweightModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (ReferenceEquals(graphicsDevice, null)) throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
            weightShaders = WeightShaders.Create(graphicsDevice);
            cbamount = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }

        [Metadata("flt.library.graphics.direct3d11.gpugeometry.blendfaceweight", "BlendFaceWeight",
           "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help = "")]
        [Operator(false)]
        public GeometryModifierDelegate This([Default(true)] bool enabled, float amount, int source1,
            int source2, int targetChannel, Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.source1 = source1;
            this.source2 = source2;
            this.targetChannel = targetChannel;
            this.amount = amount;
            this.enabled = enabled;
            this.parentModifiers = parentModifiers;

            return GeometryModifierDelegate;
        }

        private void GeometryModifierDelegate(GeometryModifierContext modifierContext)
        {
            // With fewer than two weight buffers the method returns at once, so the parent
            // modifiers do not run either. Callers must keep source1, source2 and targetChannel
            // below the buffer count.
            if (modifierContext.geometryData.indexWeightBuffers.SliceCount < 2) return;

            // When disabled, the geometry passes to the parent modifiers unchanged.
            if (!enabled)
            {
                parentModifiers.ApplyAll(modifierContext);
                return;
            }

            var geometryData = modifierContext.geometryData;
            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(cbamount, ref amount);
            // The amount is a single float bound at compute constant slot 0.
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbamount, 0, ResourceBindingStageFlags.Compute);

            graphicsContext.SetComputeState(weightShaders.ThreeWay());

            // Read slots 0 to 2 hold the per-face counts, the first source and the second source.
            // The target goes to write slot 0.
            graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.indexWeightBuffers[source1].ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geometryData.indexWeightBuffers[source2].ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geometryData.indexWeightBuffers[targetChannel].WriteView, 0);

            modifierContext.geometryData.DispatchPerFace(graphicsContext, false);

            // Direct3D 11 does not allow a resource to be bound for reading and writing at once.
            // These three read slots and the write slot are therefore cleared before the parent
            // modifiers bind their own views of the same weight buffers.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            //chain other modifiers
            parentModifiers.ApplyAll(modifierContext);
        }
    }
}
