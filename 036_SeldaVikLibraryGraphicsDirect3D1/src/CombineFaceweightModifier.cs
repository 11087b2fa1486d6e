/*
 * Blends two face-weight channels into a target channel on the GPU. This stores the channel
 * indices, amount, enabled flag and parent modifiers in fields and returns the delegate method.
 * When run, the delegate uploads the amount, binds the count buffer and both source channels as
 * read views and the target channel as a write view, runs the ThreeWay weight shader once per
 * face, unbinds, and then applies the parent modifiers. The parent modifiers therefore see this
 * modifier's output.
 */
using System;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using WeightShaders = SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders.WeightShaders;
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
    [ServiceImporter]
    public class CombineFaceweightModifier : IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly WeightShaders weightShaders;

        private DynamicConstantBuffer cbamount;

        /// <summary>
        /// Captured by This and read when the delegate runs, so the latest This call decides what
        /// every returned delegate does.
        /// </summary>
        int source1;int source2; int targetChannel;float amount;bool enabled;
        Spread<GeometryModifierDelegate> parentModifiers;
        public CombineFaceweightModifier(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
            this.weightShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<WeightShaders>(SchaderCollectionStorage.PreferShared);
            // Constant buffer sized for a single float, holding amount.
            this.cbamount = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<float>();
        }
        [MetadataAttribute("flt.library.graphics.direct3d11.gpugeometry.blendfaceweight", "BlendFaceWeight", "Direct3D11", SubCategory = "Modifiers", Author = "daldetro", Help="")]
        [OperatorAttribute(false)]
        public GeometryModifierDelegate This([DefaultAttribute(true)] bool enabled, float amount, int source1, int source2, int targetChannel, Spread<GeometryModifierDelegate> parentModifiers)
        {
            this.source1 = source1;
            this.source2 = source2;
            this.targetChannel = targetChannel;
            this.amount = amount;
            this.enabled = enabled;
            this.parentModifiers = parentModifiers;
            return this.GeometryModifierDelegate;
        }
        void GeometryModifierDelegate(GeometryModifierContext modifierContext)
        {
            // With fewer than two face-weight channels the delegate returns at once, and the
            // parent modifiers are not applied either.
            if (modifierContext.geometryData.IndexWeightChannelCount < 2)
                return;
            // When disabled the delegate is a pass-through: only the parent modifiers run.
            if (!enabled)
            {
                this.parentModifiers.ApplyAll(modifierContext);
                return;
            }
            var geo = modifierContext.geometryData;

            var graphicsContext = modifierContext.GraphicsContext;

            graphicsContext.WriteConstantBuffer(cbamount, ref amount);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbamount, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.SetComputeState(weightShaders.ThreeWay());
            
            // Slot layout: read slot 0 holds the count buffer, slot 1 source1, slot 2 source2, and
            // write slot 0 holds targetChannel.
            graphicsContext.ResourceBindings.AttachBufferReadView(geo.readCountBuffer.ReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geo.GetIndexWeightReadView(source1), 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(geo.GetIndexWeightReadView(source2), 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(geo.GetIndexWeightWriteView(targetChannel), 0);

            modifierContext.geometryData.DispatchPerFace(graphicsContext, false);

            // Clears the three read slots and the write slot. In Direct3D 11 a buffer cannot stay
            // bound for writing while later passes bind it for reading.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 3, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachWriteViewCompute(0);

            // Parents run after the blend, so they operate on the updated target channel.
            this.parentModifiers.ApplyAll(modifierContext);

        }



        public void Dispose()
        {
            graphicsDevice.ShaderCollectionFactory.Release(this.weightShaders);
            Utilities.SafeDispose(ref cbamount);
        }
    }
}
