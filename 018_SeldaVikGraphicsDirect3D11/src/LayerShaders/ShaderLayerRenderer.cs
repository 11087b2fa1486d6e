/*
 * Turns a compiled effect into a render-layer command that draws a spread of geometries with the
 * effect's first pass. The constructor creates input pins, reads pass annotations for a forced
 * topology, per-vertex drawing and a default instance count, and builds three lists of actions
 * that push pin values into the effect. Render checks the geometry and enabled pins, then runs a
 * LayerRenderTask. The task pushes the render state, runs the context-level actions once, and then
 * for each slice binds geometry, runs the per-slice actions, applies the pass and picks a draw
 * call. It pops the state at the end.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11.Effects;
using SeldaVik.Graphics.Direct3D11.LayerRenderer;
using SeldaVik.Runtime.Graph;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using System;
using EffectPass = SeldaVik.Graphics.Direct3D11.Effects.EffectPass;
using System.Collections.Generic;
using SharpDX.Direct3D;

namespace SeldaVik.Graphics.Direct3D11.LayerShaders
{
    public class ShaderLayerRenderer : IRenderHost, IDisposable
    {
        readonly Direct3D11GraphicsDevice graphicsDevice;
        readonly IRootNodeContainer container;

        /// <summary>
        /// The whole renderer uses only technique 0, pass 0 of this effect.
        /// </summary>
        EffectInstance effect;
        EffectPass pass;

        GeometryBindingContext bindingContext;

        IDataSink<RenderState> renderState;
        IDataSink<Spread<Geometry>> geometry;
        IDataSink<Spread<SharpDX.Matrix>> transform;
        IDataSink<Spread<int>> instanceCounts;
        IDataSink<bool> forceNullLayout;

        IDataSource<RenderLayerItem> output;

        IDataSink<bool> enabled;

        List<Action<int>> effectPinActions;
        List<Action<RenderLayerContext>> contextActions;
        List<Action<RenderLayerContext, LayerRenderObject>> objectActions;

        /// <summary>
        /// Stays Undefined unless the "topology" annotation parses, and only a non-Undefined value
        /// overrides the topology set by the pass.
        /// </summary>
        PrimitiveTopology forcedTopology;
        bool drawPerVertex;
        int instanceCount;

        /// <summary>
        /// A single object is reused and overwritten for every slice, so object actions must not
        /// keep a reference to it past their call.
        /// </summary>
        LayerRenderObject renderObject = new LayerRenderObject();

        public ShaderLayerRenderer(Direct3D11GraphicsDevice graphicsDevice, IRootNodeContainer container, byte[] shaderByteCode)
        {
            this.container = container;
            this.graphicsDevice = graphicsDevice;
            this.container = container;

            this.effect = EffectInstance.FromMemory(graphicsDevice, shaderByteCode);
            this.pass = effect.GetTechniqueByIndex(0).GetPassByIndex(0);

            this.renderState = container.CreateDataSink<RenderState>("Render State", order: -10);
            this.geometry = container.CreateDataSink<Spread<Geometry>>("Geometry", order: -9);
            this.transform = container.CreateDataSink<Spread<SharpDX.Matrix>>("Transform In", Spread<SharpDX.Matrix>.SingleItem(SharpDX.Matrix.Identity), order: -8);
            // The default single -1 means "no per-slice instance count", so drawing falls through
            // to the annotation count or to a plain draw.
            this.instanceCounts = container.CreateDataSink<Spread<int>>("Instances Count", Spread<int>.SingleItem(-1), order: -7);
            this.forceNullLayout = container.CreateDataSink("Force Null Layout", false, order: -6);
            this.enabled = container.CreateDataSink("Enabled", true, order: 10000);

            this.output = container.CreateDataSource<RenderLayerItem>("Output", order: 0);

            // The layer item only captures a callback, so no drawing happens until the layer
            // pipeline invokes it with a context.
            this.output.Value = RenderLayerItem.Command(container.Title.Value, (context) =>
            {
                Render(context);
            });

            string topology = null;
            if (pass.TryGetStringAnnotationByName("topology", ref topology))
            {
                try
                {
                    // A case-insensitive name match, for example "trianglelist". An unknown name
                    // throws, is swallowed, and leaves the topology Undefined.
                    forcedTopology = (PrimitiveTopology)Enum.Parse(typeof(PrimitiveTopology), topology, true);
                }
                catch { }
            }

            drawPerVertex = false;
            pass.TryGetBoolAnnotationByName("pervertex", ref drawPerVertex);

            instanceCount = 0;
            pass.TryGetIntAnnotationByName("instancecount", ref instanceCount);

            // Effect pin actions take a slice index, context actions run once per render, and
            // object actions run per slice with the current render object.
            this.effectPinActions = EffectActionFactory.ProcessStandardPinActionsSpread(this.graphicsDevice, container, effect);
            this.contextActions = LayerActionFactory.ProcessLayerContextActions(this.graphicsDevice, container, effect);
            this.objectActions = LayerActionFactory.ProcessLayerContextObjectActions(this.graphicsDevice, container, effect);

            // Built from the pass's input signature so geometry can be bound to the layout the
            // vertex shader expects.
            this.bindingContext = this.graphicsDevice.CreateGeometryBindingContext(this.pass.Signature);
        }
        
        void Render(RenderLayerContext layerContext)
        {
            // A null geometry spread skips rendering even when the node is enabled.
            if (geometry.Value == null) return;
            if (enabled.Value)
            {
                var task = new LayerRenderTask
                {
                    layerContext = layerContext,
                    renderer = this
                };
                task.Execute(layerContext.GraphicsContext);
            }
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref effect);
            Utilities.SafeDispose(ref bindingContext);
        }

        public void Apply(Direct3D11GraphicsContext graphicsContext)
        {
        }

        /// <summary>
        /// A struct command that carries the layer context and renderer for one render call.
        /// Execute runs immediately on the graphics context passed in.
        /// </summary>
        struct LayerRenderTask : IGraphicsCommand
        {
            public RenderLayerContext layerContext;
            public ShaderLayerRenderer renderer;

            public string Name => renderer.container.Title.Value;

            public void Execute(Direct3D11GraphicsContext graphicsContext)
            {
                // Starts from a cleared pipeline so state left by earlier layers does not affect
                // this effect.
                graphicsContext.ClearPipelineState();

                _ = renderer.transform.Value.Buffer;

                if (renderer.renderState.Value != null)
                {
                    graphicsContext.PushState(renderer.renderState.Value);
                }

                for (int i = 0; i < renderer.contextActions.Count; i++)
                {
                    renderer.contextActions[i].Invoke(layerContext);
                }

                // The loop runs over the larger of the transform and geometry counts, so a single
                // transform can serve many geometries and the reverse. Indices past a shorter
                // spread rely on that spread's indexer.
                int sliceCount = SpreadUtilities.SpreadMax(renderer.transform.Value.SliceCount, renderer.geometry.Value.SliceCount);
                for (int index = 0; index < sliceCount; ++index)
                {
                    Geometry geometry = renderer.geometry.Value[index];

                    if (geometry == null) continue;

                    // With a null layout, no input layout is bound from the signature; the
                    // topology defaults to triangle list and the geometry attaches itself.
                    if (renderer.forceNullLayout.Value)
                    {
                        graphicsContext.AttachNullLayout(PrimitiveTopology.TriangleList);
                        geometry.Attach(graphicsContext);
                    }
                    else
                    {
                        graphicsContext.TryAttachGeometry(geometry, renderer.bindingContext);
                    }

                    renderer.renderObject.Geometry = geometry;
                    renderer.renderObject.Index = index;
                    renderer.renderObject.WorldMatrix = renderer.transform.Value[index];

                    for (int i = 0; i < renderer.effectPinActions.Count; i++)
                    {
                        renderer.effectPinActions[i].Invoke(index);
                    }

                    for (int i = 0; i < renderer.objectActions.Count; i++)
                    {
                        renderer.objectActions[i].Invoke(layerContext, renderer.renderObject);
                    }

                    // The pass is applied after the pin and object actions so it uploads the
                    // values they just set for this slice.
                    renderer.pass.Apply(graphicsContext);

                    if (renderer.forcedTopology != PrimitiveTopology.Undefined)
                    {
                        graphicsContext.SetPrimitiveTopology(renderer.forcedTopology);
                    }

                    // Draw choice in priority order. Per-vertex drawing comes first, then a
                    // per-slice count of 0 or more, then an annotation count above 1, else a plain
                    // draw. For example, counts {-1} with an annotation of 4 gives
                    // DrawInstanced(4), and a slice count of 0 gives DrawInstanced(0).
                    if (renderer.drawPerVertex)
                    {
                        renderer.geometry.Value[index].DrawPerVertex(graphicsContext);
                    }
                    else if (renderer.instanceCounts.Value[index] > -1)
                    {
                        geometry.DrawInstanced(graphicsContext, renderer.instanceCounts.Value[index]);
                    }
                    else if (renderer.instanceCount > 1)
                    {
                        geometry.DrawInstanced(graphicsContext, renderer.instanceCount);
                    }
                    else
                    {
                        geometry.Draw(graphicsContext);
                    }
                }

                // Pops only when a state was pushed above, keeping the state stack balanced.
                if (renderer.renderState.Value != null)
                {
                    graphicsContext.PopState();
                }
            }
        }
    }
}
