/*
 * Runs a compiled compute shader that writes 4-byte elements through a counter-enabled structured
 * buffer view. It publishes both the buffer and a counter source to the node graph. Setup matches
 * the slicewise renderer: the effect is loaded from bytecode, then sinks, sources and the two
 * action lists are created. Each Process call reallocates when the element count changes, sets the
 * context and variables, applies the first pass, binds the write view to compute slot 0,
 * dispatches over every element and publishes the read view.
 */
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Runtime.Graph;
using SharpDX.Direct3D11;
using System;
using EffectPass = SeldaVik.Graphics.Direct3D11.Effects.EffectPass;
using System.Collections.Generic;
namespace SeldaVik.Graphics.Direct3D11.ComputeShaders {
    public class ShaderWhereComputeRenderer : IDisposable {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;
        private EffectInstance effect;
        private EffectPass pass;
        private StructuredBufferReadView readView;
        private StructuredBufferWriteView writeView;
        private readonly IDataSink<int> outputSize;
        private readonly IDataSource<StructuredBufferReadView> output;
        private readonly IDataSource<StructuredBufferCounterSource> outputCounter;
        private readonly IDataSink<bool> enabled;
        private readonly ComputeRenderContext renderContext = new ComputeRenderContext();
        private readonly List<Action<int>> effectPinActions;
        private readonly List<Action<ComputeRenderContext>> contextActions;
        public ShaderWhereComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode) {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            this.effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            pass = effect.GetTechniqueByIndex(0).GetPassByIndex(0);
            // There is no stride sink here because the element size is fixed at sizeof(int), which
            // is 4 bytes.
            this.outputSize = container.CreateDataSink<int>("Output Element Count", 128, 0);
            this.enabled = container.CreateDataSink<bool>("Enabled", true, 10000);
            this.output = container.CreateDataSource<StructuredBufferReadView>("Output", 0);
            this.outputCounter = container.CreateDataSource<StructuredBufferCounterSource>("Counter Source", 0);
            contextActions = ComputeActionFactory.ProcessLayerContextActions(this.graphicsDevice, container, effect);
            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(this.graphicsDevice, container, effect);
        }

        public void Process() {
            // Test if we need to reset readView
            if (writeView != null && writeView.ElementCount != outputSize.Value) {
                // Only the element count is compared, since the stride never changes. For example,
                // changing the count from 128 to 64 disposes both views and reallocates.
                Utilities.SafeDispose(ref writeView);
                Utilities.SafeDispose(ref readView);
            }
            // Allocate
            if (writeView == null) {
                // A buffer of 128 elements takes 512 bytes. The buffer object is disposed at the
                // end of the using block, while the acquired views stay in fields.
                using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(outputSize.Value, sizeof(int))) {
                    readView = buffer.AcquireReadView();
                    writeView = buffer.AcquireWriteView(StructuredBufferWriteViewOption.Counter);
                }
                // A new counter source is published only when the write view is recreated, so it
                // always wraps the current write view.
                outputCounter.Value = new StructuredBufferCounterSource(writeView);
            }
            var gc = graphicsDevice.GraphicsContext;
            // Output
            renderContext.OutputView = writeView;
            // Shader variables with the OUTPUTELEMENTCOUNT semantic receive this value through the
            // context actions.
            renderContext.OutputElementCount = writeView.ElementCount;

            // Prepare Layer Context
            for (var i = 0; i < contextActions.Count; i++) {
                contextActions[i](renderContext);
            }
            // Prepare Effects
            for (var i = 0; i < effectPinActions.Count; i++) {
                effectPinActions[i](0);
            }
            // The pass is applied after the actions have written their variables.
            pass.Apply(gc);
            gc.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0, 0);
            // The dispatch size comes only from the element count, with no second argument as in
            // the slicewise renderer.
            gc.DispatchX(readView.ElementCount);
            gc.ResourceBindings.DetachWriteViewCompute(0);
            output.Value = readView;
        }
        public void Dispose() {
            // The views are released before the effect they were used with.
            Utilities.SafeDispose(ref writeView);
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref effect);
        }
    }
}
