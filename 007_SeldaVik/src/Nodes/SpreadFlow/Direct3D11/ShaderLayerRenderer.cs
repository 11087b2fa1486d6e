/*
 * Draws an HLSL effect once per slice as a layer in the node graph. The constructor and
 * AttachEffect create the Render State, Geometry, Transform In and Enabled input pins plus a layer
 * output whose delegate is Render, and AttachEffect also has EffectActionFactory turn the effect's
 * variables into grouped actions. Evaluate sets SpreadMax from the transform and input slice
 * counts. Render then replays the actions: single-slice inputs once, then global actions, then for
 * each slice the multi-slice inputs and object actions before applying the pass and drawing. The
 * geometry binding context is cached until the effect or technique changes.
 */
using FeralTic.DX11;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.SpreadFlow.Direct3D11;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.SpreadFlow.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Collections.Generic;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11
{
    public class ShaderLayerRenderer : IDisposable
    {
        readonly RenderDevice device;
        readonly Direct3D11GraphicsDevice graphicsDevice;


        readonly IRootNodeContainer container;
        /// <summary>
        /// Current effect instance; it is disposed and replaced by AttachEffect and disposed by
        /// Dispose.
        /// </summary>
        EffectInstance instance;

        EffectTechniqueSelector techniqueSelector;

        /// <summary>
        /// Built lazily in Render from the input signature of pass 0 and discarded whenever the
        /// effect or technique changes, because the input layouts it hands out depend on that
        /// signature.
        /// </summary>
        GeometryBindingContext bindingContext;

        IDataSink<Graphics.Direct3D11.RenderState> renderState;
        IDataSink<Graphics.Direct3D11.Geometry> geometry;
        IDataSink<Spread<Matrix>> transform;
        IDataSource<SeldaVik.SpreadFlow.Direct3D11.DX11Layer> output;
        IDataSink<bool> enabled;

        /// <summary>
        /// Action lists built by EffectActionFactory for the attached effect; while this is null,
        /// Evaluate sizes SpreadMax from the transforms alone.
        /// </summary>
        EffectActionAggregatorResult effectActions;

        /// <summary>
        /// Number of draw calls for the frame, written by Evaluate and read by Render.
        /// </summary>
        int SpreadMax;

        /// <summary>
        /// Created on the first Render from the context passed there and reused on later calls.
        /// </summary>
        Direct3D11GraphicsContext graphicsContext;

        /// <summary>
        /// One instance is shared by every draw call; Render overwrites its index, geometry and
        /// world transform for each slice before validators and object actions read it.
        /// </summary>
        DX11ObjectRenderSettings objSettings = new DX11ObjectRenderSettings();

        /// <summary>
        /// Input actions whose source has more than one slice; the list is rebuilt on each Render
        /// and each entry is called with the draw index.
        /// </summary>
        List<Action<int>> multiSlices = new List<Action<int>>();

        public ShaderLayerRenderer(FeralTic.DX11.RenderDevice device, Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container)
        {
            this.container = container;
            this.device = device;
            this.graphicsDevice = graphicsDevice;

            this.container = container;
            // The selector calls back into TechniqueValueChanged when the chosen technique
            // changes.
            this.techniqueSelector = new EffectTechniqueSelector(container, () => { TechniqueValueChanged(); });

            CreateDefaultPins();
        }

        public void AttachEffect(DX11Effect effect)
        {
            // The old instance and binding context are released before the new instance is built,
            // so the next Render rebuilds the layout cache from the new effect's signature.
            if (instance != null) { instance.Dispose(); instance = null; }
            if (bindingContext != null) { bindingContext.Dispose(); bindingContext = null; }
            instance = new EffectInstance((FeralTic.DX11.DxDevice)device, effect);

            // Pin changes are bracketed by bulk updates; the default pins are recreated first, and
            // ProcessEffect adds the effect's own pins before both updates end.
            container.PinFactory.BeginBulkUpdate();
            container.BeginBulkUpdate();

            CreateDefaultPins();
            effectActions = EffectActionFactory.ProcessEffect(device, container, instance);
            container.PinFactory.EndBulkUpdate();
            container.EndBulkUpdate();
        }

        void CreateDefaultPins()
        {
            if (techniqueSelector != null)
            {
                // Rebinds the technique selector to the current instance, which is still null when
                // this runs from the constructor.
                techniqueSelector.Attach(instance);
            }

            renderState = container.CreateDataSink<Graphics.Direct3D11.RenderState>("Render State", null, -10);
            geometry = container.CreateDataSink<Graphics.Direct3D11.Geometry>("Geometry", null, -9);
            // Transform In defaults to a single identity matrix, so an unconnected pin still
            // reports one slice.
            transform = container.CreateDataSink<Spread<Matrix>>("Transform In", Spread<Matrix>.SingleItem(Matrix.Identity), -8);

            enabled = container.CreateDataSink<bool>("Enabled", true, 10000);
            // Render becomes the layer output's delegate, so whatever renders that layer calls
            // back into this object.
            output = container.CreateLayerOutput(this.Render);
        }

        /// <summary>
        /// SpreadMax is the largest slice count of the transforms and the effect's inputs, so the
        /// draw loop below makes one draw call per slice; an empty spread draws nothing.
        /// </summary>
        public void Evaluate()
        {
            SpreadMax = transform.Value.SliceCount;
            if (effectActions != null)
            {
                for (int i = 0; i < effectActions.SliceActions.Count; i++)
                {
                    // Each SliceActions entry is a function returning its input's current slice
                    // count, folded into SpreadMax one input at a time.
                    SpreadMax = SpreadUtilities.SpreadMax(SpreadMax, effectActions.SliceActions[i]().SliceCount);
                }
            }
        }

        void TechniqueValueChanged()
        {
            if (bindingContext != null) { bindingContext.Dispose(); bindingContext = null; }
            // Dropping the binding context makes the next Render rebuild it from the new
            // technique's pass 0 signature.
            instance.SelectTechnique(techniqueSelector.TechniqueName);
        }

        public void Render(RenderContext context, DX11RenderSettings settings)
        {
            if (graphicsContext == null)
            {
                // The graphics context is built once from the first render context and the
                // device's default render states; later contexts do not replace it.
                graphicsContext = new Direct3D11GraphicsContext((global::SharpDX.Direct3D11.DeviceContext2)context, graphicsDevice.RenderStates.Default);
            }
            // Without slices, geometry or transforms nothing is drawn and no state is pushed; the
            // transform check also keeps the modulo further down from dividing by zero.
            if (SpreadMax == 0) return; //do nothing
            if (geometry.Value == null) return; //do nothing
            if (transform.Value.SliceCount == 0) return; //do nothing
            if (enabled.Value)
            {
                var currentInstance = instance;
                var transforms = transform.Value.Buffer;
                // A connected render state is pushed here and popped after drawing, so it applies
                // only to this layer's draws.
                if (renderState.Value != null) { context.RenderStateStack.Push(renderState.Value); }

                context.ClearPipelineStages();

                var gActions = effectActions.GlobalSettingsActions;
                var iActions = effectActions.InputActions;
                var oActions = effectActions.ObjectSettingsActions;
                var sActions = effectActions.SliceActions;


                multiSlices.Clear();

                // apply slice actions
                for (int i = 0; i < iActions.Count; i++)
                {
                    // sActions and iActions are indexed together, so entry i of each must describe
                    // the same input. A single-slice input is set once from slice 0 for all draws;
                    // the others are deferred to the draw loop.
                    if (sActions[i]().SliceCount == 1)
                    {
                        iActions[i](0);

                    }
                    else
                    {
                        multiSlices.Add(iActions[i]);
                    }
                }

                // apply global action actions
                for (int i = 0; i < gActions.Count; i++)
                {
                    // Global actions receive the frame's settings once, before any draw.
                    gActions[i](settings);
                }

                if (bindingContext == null)
                {
                    var pass0 = instance.GetPass(0);
                    var signature = pass0.Description.Signature;
                    bindingContext = graphicsDevice.CreateGeometryBindingContext((byte[])signature);
                }

                global::SharpDX.Direct3D11.InputLayout layout;
                // If this signature has no layout for the geometry's slot, nothing is drawn, but
                // CleanUpCS and the render state pop still run.
                if (bindingContext.TryGetLayout(geometry.Value.LayoutSlotId, out layout))
                {
                    context.Context.InputAssembler.InputLayout = layout;

                    geometry.Value.Attach(graphicsContext);

                    for (int index = 0; index < SpreadMax; index++)
                    {
                        if (geometry.Value == null) { continue; }

                        objSettings.DrawCallIndex = index;
                        objSettings.Geometry = null;
                        // Transforms wrap around; with 2 transforms and SpreadMax 5, draws 0 to 4
                        // use transforms 0, 1, 0, 1, 0.
                        objSettings.WorldTransform = transforms[index % transform.Value.SliceCount];

                        // The validators in settings can skip a slice; a skipped slice applies no
                        // per-slice inputs and issues no draw.
                        if (settings.ValidateObject(objSettings))
                        {
                            for (int i = 0; i < multiSlices.Count; i++)
                            {
                                // Per-slice inputs and object actions run before the pass is
                                // applied, so the pass picks up this slice's values.
                                multiSlices[i](index);
                            }

                            for (int i = 0; i < oActions.Count; i++)
                            {
                                oActions[i](objSettings, settings);
                            }

                            currentInstance.ApplyCurrentPass(context);

                            geometry.Value.Draw(graphicsContext);
                        }

                    }
                }

                context.CleanUpCS();

                if (renderState.Value != null) { context.RenderStateStack.Pop(); }
            }
        }

        public void Dispose()
        {
            if (instance != null) { instance.Dispose(); instance = null; }
        }
    }
}
