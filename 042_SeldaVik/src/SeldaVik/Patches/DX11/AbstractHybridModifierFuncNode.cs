/*
 * Acts as a compute-geometry modifier that reshapes a parent geometry in place by running an
 * effect built from a shared host template plus the connected displacement and point functions,
 * then hands the geometry on to downstream modifiers. AssignContainer must run before anything
 * else, because it creates the predicate, displacer and point handlers, the downstream modifier
 * handler and the Enabled and Generation parameters. A change in either sub-function handler
 * recompiles the effect, and Modify uses whatever effect currently exists. Subclasses supply the
 * host template name and the PrepareShader/EndShader hooks that bracket each draw.
 */
using System;
using System.Collections.Generic;
using SeldaVik.API;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX.D3DCompiler;
using System.Linq;
using SharpDX.Direct3D;
using FeralTic.DX11.Geometry;
using SharpDX.Direct3D11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Rendering.ComputeGeometry.Hybrids;
using SeldaVik.Core.DX11.Library;

namespace SeldaVik.Patches.DX11 {
    public abstract class AbstractHybridModifierFuncNode : ISceneGraphNodeInstance, IComputeModifierObject {
        protected ComputeModifierHandler modifierhandler;
        protected GenericHandler<DisplaceFunctionBuilder> subdisplacer;
        protected GenericHandler<TrianglePointBuilder> subpoint;
        /// <summary>
        /// When enabled, this provides the index data for the draw through Apply; otherwise Modify
        /// copies the parent's own indices.
        /// </summary>
        PredicateIndexBuilder predicator;

        protected INodeParameter<bool> enabled;
        /// <summary>
        /// Exposed as the "Generation" parameter, default 1, and written into the effect on every
        /// enabled Modify.
        /// </summary>
        private INodeParameter<int> generationid;

        protected ISceneGraphNodeContainer Container { get; private set; }
        protected RenderContext RenderContext { get; private set; }
        protected EffectInstance ShaderInstance { get; private set; }

        /// <summary>
        /// True by default, because the draw writes back into the parent's own position, normal and
        /// index buffers instead of new ones.
        /// </summary>
        public virtual bool IsInPlace {
            get {
                return true;
            }
        }
        protected abstract string ShaderHostName { get; }
        /// <summary>
        /// Host templates are looked up under a shared prefix, so "foo" maps to
        /// "modifiers.hybrid.foo".
        /// </summary>
        private string ShaderHostPath {
            get {
                return "modifiers.hybrid." + ShaderHostName;
            }
        }
        private string GetHostCode() {
            return ShaderManager.Instance.GetShaderHostCode(ShaderHostPath);
        }
        
        protected virtual void Initialized() {
        }
        protected virtual void OnSubObjectConnect(object instance) {

        }
        protected virtual void OnSubObjectDisconnect(object instance) {

        }

        protected virtual bool AllowPoint {
            get {
                return true;
            }
        }
        /// <summary>
        /// Registers this node as the container's IComputeModifierObject and subscribes to sink
        /// connect and disconnect events, which forward to the virtual hooks; Initialized runs
        /// last, so overrides see every handler and parameter.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.Container = container;
            this.Container.BindInterface<IComputeModifierObject>(this);
            this.RenderContext = container.RenderContext;

            predicator = new PredicateIndexBuilder(container);
            subdisplacer = new GenericHandler<DisplaceFunctionBuilder>(container);
            subdisplacer.InvalidateRequest += InvalidateRequest;
            subpoint = new GenericHandler<TrianglePointBuilder>(container);
            subpoint.InvalidateRequest += InvalidateRequest;

            // Carries the parent on to the next modifiers; every path through Modify ends with its
            // Apply.
            this.modifierhandler = new ComputeModifierHandler(container,true);
            
            Container.AddHandler<IComputeModifierObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // Enabled defaults to on; when it is off, Modify still raises PostModify and forwards
            // the geometry untouched.
            this.enabled = Container.PresetEnabledToggle(true);
            this.generationid = Container.CreateParameter<int>("Generation",1);
            this.Initialized();
        }

        private void Sink_SubObjectDisconnected(object instance) {
            this.OnSubObjectDisconnect(instance);
        }

        private void Sink_SubObjectConnected(object instance) {
            this.OnSubObjectConnect(instance);
        }

        private void InvalidateRequest(object sender, EventArgs e) {
            CompileShader();
        }

        /// <summary>
        /// Rebuilds the effect whenever a displacer or point function changes. Compilation needs a
        /// displacer; with none, ShaderInstance stays null and Modify passes the geometry through unmodified.
        /// </summary>
        private void CompileShader() {
            if (ShaderInstance != null) {
                ShaderInstance.Dispose();
                ShaderInstance = null;
            }
            if (subdisplacer.Interface != null) {
                var macros = new List<ShaderMacro>();
                string code = GetHostCode();
                string includeCode = "";

                if (subdisplacer.Interface != null) {
                    includeCode += subdisplacer.Interface.IncludeCode;
                    macros.Add(new ShaderMacro("USE_DISPLACER", 1));
                }

                if (subpoint.Interface != null) {
                    includeCode += subpoint.Interface.IncludeCode;
                    includeCode += subpoint.Interface.HiddenCbufferCode;                    
                }

                code = code.Replace("#include <subshaders.fxh>",
                    includeCode
                    );

                if (subdisplacer.Interface!=null) {
                    // The displacement placeholder becomes one call, e.g. "dispamount =
                    // Wave(p,n,iv);" for a function named Wave.
                    code = code.Replace("#include <dispfunction.fxh>",
               "dispamount = " + subdisplacer.Interface.FunctionName + "(p,n,iv);"
               );
                }


                if (subpoint.Interface != null) {
                    macros.Add(new ShaderMacro("USE_POINT", 1));
                    macros.Add(new ShaderMacro("INCLUDER", 1));
                    // Each "TriPoint::" qualifier is stripped from the point call text before it
                    // is assigned to p.
                    code = code.Replace("#include <pointfunction.fxh>",
               "float3 p = "+ subpoint.Interface.FunctionCall("tri").Replace("TriPoint::","")
               );
                }

                // A failed compile leaves ShaderInstance null, and Modify treats that as a
                // pass-through.
                var eff = ShaderManager.Instance.GetHostShader(Container.NodeId, ShaderHostPath, code,macros.ToArray());
                if (eff.IsCompiled) {
                    ShaderInstance = new EffectInstance(RenderContext.Device, eff);
                }
            }
        }

        /// <summary>
        /// PreModify always fires first, and on every path PostModify fires before the downstream
        /// Apply, so listeners see the geometry after this node's draw but before later modifiers
        /// change it.
        /// </summary>
        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings) {
            if (PreModify != null)
                PreModify(this, parent);
            // Without a compiled shader the geometry goes through PostModify and on to the
            // downstream modifiers, unmodified.
            if (ShaderInstance == null) {
                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent, this, settings);
                return;
            }
            
            if (enabled.Value) {                
                // Clears stages left by earlier work before this node's effect is bound.
                RenderContext.ClearPipelineStages();
                
                  int[] istart = null;
                // Predicate path: the predicator supplies the indices and all three UAV counters
                // are kept (-1). Default path: the parent's indices are copied, a draw call for
                // one instance is generated, and only the index write buffer's counter is reset to
                // 0.
                if (predicator.Enabled) {                    
                    predicator.Apply(RenderContext, parent);
                    parent.Geometry.Bind(RenderContext, PrimitiveTopology.PatchListWith3ControlPoints);
                    istart = new int[] { -1, -1, -1 };
                }
                else {
                   parent.Geometry.CopyIndices(RenderContext);
                    parent.Geometry.GenerateDrawCall(RenderContext, 1);
                    parent.Geometry.Bind(RenderContext, PrimitiveTopology.PatchListWith3ControlPoints);
                    istart = new int[] { -1, -1, 0 };
                }

                // PrepareShader runs after the geometry is bound but before Generation and the
                // sub-function values are set, so any value it sets under one of those names is
                // overwritten.
                this.PrepareShader(parent);
                this.ShaderInstance.SetByName("Generation", generationid.Value);
                if (subdisplacer.Interface != null) {
                    subdisplacer.Interface.Apply(ShaderInstance);
                }
                if (subpoint.Interface != null) {
                    subpoint.Interface.Apply(ShaderInstance);
                }
                ShaderInstance.ApplyPass(RenderContext, 0);

                // The UAVs start at slot 1 (u1 position, u2 normals, u3 index write) and use the
                // counter values chosen above.
                RenderContext.Context.OutputMerger.SetUnorderedAccessViews(1, 
                    new[] { parent.Geometry.Vertices.PositionBuffer.UnorderedView,
                            parent.Geometry.Vertices.NormalsBuffer.UnorderedView,
                            parent.Geometry.Indices.IndexWriteBuffer.UnorderedView
                    },

                     istart);
                parent.Geometry.Draw(RenderContext);
                              
                RenderContext.RenderTargetStack.Apply();

                // EndShader runs after the draw and after the render targets are reapplied.
                this.EndShader(parent);

                if (PostModify != null)
                    PostModify(this,parent);
                // -- next modifier inline process

                modifierhandler.Apply(parent,this,settings);

            } else {
                // The disabled path is the same pass-through as the missing-shader case, so
                // downstream modifiers still run.
                if (PostModify != null)
                    PostModify(this, parent);

                modifierhandler.Apply(parent, this, settings);
            }
        }
        /// <summary>
        /// Subclass hooks around each enabled draw; neither is called when the effect is missing or
        /// the node is disabled.
        /// </summary>
        protected abstract void PrepareShader(IComputeGeometryObject geometry);
        protected abstract void EndShader(IComputeGeometryObject geometry);
        public void Dispose() {
            if (ShaderInstance != null)
                ShaderInstance.Dispose();
        }

        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;
    }
}
