/*
 * Runs the first pass of a compiled effect as a layer command that ends in a dispatch instead of a
 * draw. The constructor loads the effect and creates Dispatcher, Transform In and Enabled pins. It
 * adds an Output pin holding a command bound to Render, and gets lists of per-slice, per-context
 * and per-object actions from the action factories. Render calls the context actions once, then
 * for each transform slice runs the slice actions with its index and the object actions with the
 * shared LayerRenderObject. It then applies the pass once and dispatches through the layer
 * context's custom dispatcher if present, else through the Dispatcher pin.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Graphics.Direct3D11.SceneRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX;
using System;
using System.Collections.Generic;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    /// <summary>
    /// Per-object record handed to each object action. Only one instance is used, refilled for
    /// every slice, so actions should read it during the call rather than keep it.
    /// </summary>
    public sealed class LayerRenderObject
    {
        public Geometry Geometry;
        public Matrix WorldMatrix;
        public int Index;
    }

    public class ShaderLayerComputeRenderer : IRenderHost, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;
        EffectInstance effect;
        EffectPass pass;

        IDataSink<Dispatcher> dispatcher;
        IDataSink<Spread<Matrix>> transform;
        IDataSource<RenderLayerItem> output;
        IDataSink<bool> enabled;

        List<Action<int>> effectPinActions;
        List<Action<RenderLayerContext>> contextActions;
        List<Action<RenderLayerContext, LayerRenderObject>> objectActions;

        /// <summary>
        /// Single reused instance: Render overwrites WorldMatrix for each slice, so no object is
        /// allocated per slice.
        /// </summary>
        LayerRenderObject renderObject = new LayerRenderObject(); 

        public ShaderLayerComputeRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;

            this.container = container;
            this.effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            // Only technique 0, pass 0 is ever applied by this class; any other techniques or
            // passes in the effect are not used.
            this.pass = effect.GetTechniqueByIndex(0).GetPassByIndex(0);

            dispatcher = this.container.CreateDataSink<Dispatcher>("Dispatcher", null);
            // Defaults to one identity matrix, so the slice loop runs exactly once when nothing is
            // connected.
            transform = this.container.CreateDataSink("Transform In", Spread<Matrix>.SingleItem(Matrix.Identity), -8);
            enabled = this.container.CreateDataSink("Enabled", true, 10000);

            output = this.container.CreateDataSource<RenderLayerItem>("Output");
            output.Value = RenderLayerItem.Command(this.container.Title.Value, Render);

            // The three action lists are built once here; Render only replays them in a fixed
            // order: context actions first, then slice and object actions per transform.
            effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(this.graphicsDevice, container, effect);
            contextActions = LayerActionFactory.ProcessLayerContextActions(this.graphicsDevice, container, effect);
            objectActions = LayerActionFactory.ProcessLayerContextObjectActions(this.graphicsDevice, container, effect);

        }

        void Render (RenderLayerContext layerContext)
        {
            // A dispatcher from one of the two sources is required; with neither, nothing is bound
            // or dispatched. When both exist, the layer context's custom dispatcher wins.
            if (dispatcher.Value == null && layerContext.CustomDispatcher == null)
            {
                //if no dispatcher assigned, don't process
                return;
            }

            if (this.enabled.Value)
            {
                var graphicsContext = layerContext.GraphicsContext;
                // Clears any pipeline state left by earlier work before this layer binds its own
                // resources.
                graphicsContext.ClearPipelineState();

                //
                // Set the pipeline
                // 

                var instanceCount = transform.Value.Buffer;

                //
                //  set transform per object
                // 

                renderObject.Geometry = null;

                for (int g = 0; g < contextActions.Count; g++)
                {
                    var action = contextActions[g];
                    action(layerContext);
                }

                // Each slice runs its actions with its own index, but the pass is applied and
                // dispatched only once, after this loop, not once per slice.
                for (int i = 0; i < transform.Value.SliceCount; i++)
                {
                    renderObject.WorldMatrix = transform.Value[i];

                    for (int c = 0; c < effectPinActions.Count; c++)
                    {
                        effectPinActions[c](i);
                    }

                    for (int m = 0; m < objectActions.Count; m++)
                    {
                        objectActions[m](layerContext, renderObject);
                    }
                }

                // Applying the pass after every action has run means the values they set are in
                // place when the dispatch executes.
                pass.Apply(graphicsContext);

                if (layerContext.CustomDispatcher != null)
                {
                    layerContext.CustomDispatcher.Dispatch(graphicsContext);
                }
                else
                {
                    dispatcher.Value.Dispatch(graphicsContext);
                }

                
            }

        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref this.effect);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {

        }

    }
}
