/*
 * Runs a compiled compute shader that writes into a GPU structured buffer and exposes the result
 * to the node graph. The constructor loads the effect from bytecode, creates the sinks and the
 * Output source, and collects per-variable setters from both action factories. Each Process call
 * rebuilds the buffer when the count or stride sinks change, fills the render context and runs the
 * actions. It then applies the first pass, binds the append write view to compute slot 0,
 * dispatches and publishes the read view.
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
    public class ShaderSlicewiseComputeRenderer : IDisposable {
        public enum OutputMode { Fixed, Max, First }
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        private readonly IRootNodeContainer container;
        private EffectInstance effect;
        private EffectPass pass;
        private StructuredBufferReadView readView;
        private StructuredBufferWriteView writeView;
        private readonly IDataSink<OutputMode> outputMode;
        private readonly IDataSink<int> outputSize;
        private readonly IDataSink<int> outputStride;
        private readonly IDataSource<StructuredBufferReadView> output;
        private readonly IDataSink<bool> enabled;
        private readonly ComputeRenderContext renderContext = new ComputeRenderContext();
        private readonly List<Action<int>> effectPinActions;
        private readonly List<Action<ComputeRenderContext>> contextActions;
        /// <summary>
        /// The factory calls come after the effect is loaded because they enumerate its variables.
        /// The lists they return are reused on every Process call.
        /// </summary>
        public ShaderSlicewiseComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode) {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;
            this.effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            this.outputMode = container.CreateDataSink<OutputMode>("Output Mode", OutputMode.Max, 0);
            this.outputSize = container.CreateDataSink<int>("Output Element Count", 128, 0);
            this.outputStride = container.CreateDataSink<int>("Output Stride", 12, 1);
            this.enabled = container.CreateDataSink<bool>("Enabled", true, 10000);
            this.output = container.CreateDataSource<StructuredBufferReadView>("Output", 0);
            pass = effect.GetTechniqueByIndex(0).GetPassByIndex(0);
            contextActions = ComputeActionFactory.ProcessLayerContextActions(this.graphicsDevice, container, effect);
            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(this.graphicsDevice, container, effect);
        }

        public void Process() {
            // Test if we need to reset readView
            if (writeView != null && (writeView.ElementCount != outputSize.Value || writeView.Stride != outputStride.Value)) {
                // A change to either sink drops both views so that the block below rebuilds them.
                // For example, Output Element Count going from 128 to 256, or the stride leaving
                // its default of 12, triggers this.
                Utilities.SafeDispose(ref writeView);
                Utilities.SafeDispose(ref readView);
            }
            // Allocate
            if (writeView == null) {
                // Only the two views are kept in fields. The buffer object itself is disposed when
                // the using block ends, after both views have been acquired from it.
                using (var buffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(outputSize.Value, outputStride.Value)) {
                    readView = buffer.AcquireReadView();
                    writeView = buffer.AcquireWriteView(StructuredBufferWriteViewOption.Append);
                }
            }
            var gc = graphicsDevice.GraphicsContext;
            // Output
            renderContext.OutputView = writeView;
            // Context actions read this count, so it is taken from the allocated view.
            renderContext.OutputElementCount = writeView.ElementCount;

            // Prepare Layer Context
            for (var i = 0; i < contextActions.Count; i++) {
                contextActions[i](renderContext);
            }
            // Prepare Effects
            for (var i = 0; i < effectPinActions.Count; i++) {
                effectPinActions[i](0);
            }
            // This runs after both action loops so that the values they wrote are set before the
            // pass is applied.
            pass.Apply(gc);
            gc.ResourceBindings.AttachBufferWriteViewCompute(writeView, 0, 0);
            // The dispatch is sized from the read view's element count, which equals the Output
            // Element Count used at allocation.
            gc.DispatchX(readView.ElementCount, 64);
            gc.ResourceBindings.DetachWriteViewCompute(0);
            // Consumers get the same read view object on each call until a size or stride change
            // replaces it.
            output.Value = readView;
        }
        public void Dispose() {
            Utilities.SafeDispose(ref effect);
            Utilities.SafeDispose(ref readView);
            Utilities.SafeDispose(ref writeView);
        }
    }
}
