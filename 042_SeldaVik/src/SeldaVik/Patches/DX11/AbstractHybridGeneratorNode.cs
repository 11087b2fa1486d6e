/*
 * Compiles a per-node effect by splicing an optional displacement function and point function into
 * a shared host shader template, then runs that effect once over an assigned geometry to fill
 * position, normal and index buffers. AssignContainer must run first, because it creates the two
 * sub-function handlers whose InvalidateRequest events trigger recompilation. AssignGeometry
 * supplies the mesh, and Initialize draws only when both a geometry and a compiled effect exist.
 * The input layout is state shared by compilation, geometry assignment and drawing, and it is
 * dropped whenever either the effect or the geometry changes.
 */
using System;
using System.Collections.Generic;

using SeldaVik.API;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Patches.DX11 {


    public abstract class AbstractHybridGeneratorNode : ISceneGraphNodeInstance, IHybridInitializer {
        IDxGeometry geometry;
        InputLayout layout;
        protected ISceneGraphNodeContainer Container { get; private set; }
        protected RenderContext RenderContext { get; private set; }

        protected GenericHandler<DisplaceFunctionBuilder> subdisplacer;
        protected GenericHandler<TrianglePointBuilder> subpoint;

        protected EffectInstance ShaderInstance { get; private set; }

        protected abstract string ShaderHostName { get; }
        /// <summary>
        /// Host templates are looked up under a shared prefix, so a subclass returning "foo" loads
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
        /// Binds this node as the container's IHybridInitializer and creates both handlers; until
        /// this runs, subdisplacer and subpoint are null and CompileShader would throw a
        /// NullReferenceException.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container) {
            this.Container = container;
            Container.BindInterface<IHybridInitializer>(this);
            this.RenderContext = container.RenderContext;


            subdisplacer = new GenericHandler<DisplaceFunctionBuilder>(container);
            subdisplacer.InvalidateRequest += InvalidateRequest;
            subpoint = new GenericHandler<TrianglePointBuilder>(container);
            subpoint.InvalidateRequest += InvalidateRequest;
            
            // The subclass hook runs last, after the handlers exist, so overrides can use them.
            this.Initialized();
        }
        
        private void InvalidateRequest(object sender, EventArgs e) {
            CompileShader();
        }

        /// <summary>
        /// Recompiles from scratch: the old layout and effect are released first, because a new
        /// effect can have a different pass signature. Nothing is compiled unless a displacer is
        /// connected; a point function alone leaves ShaderInstance null.
        /// </summary>
        private void CompileShader() {
            ResetLayout();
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

                // Sub-function code replaces the include placeholder as plain text, with displacer
                // code first, then the point code and its hidden constant buffer declarations.
                code = code.Replace("#include <subshaders.fxh>",
                    includeCode
                    );

                if (subdisplacer.Interface != null) {
                    // The displacement placeholder becomes a single call; a function named Wave,
                    // for example, yields "dispamount = Wave(p,n,iv);".
                    code = code.Replace("#include <dispfunction.fxh>",
               "dispamount = " + subdisplacer.Interface.FunctionName + "(p,n,iv);"
               );
                }

                if (subpoint.Interface != null) {
                    macros.Add(new ShaderMacro("USE_POINT", 1));
                    macros.Add(new ShaderMacro("INCLUDER", 1));
                    // The point placeholder becomes an assignment to p from the builder's call on
                    // "tri", with every "TriPoint::" qualifier removed from the call text.
                    code = code.Replace("#include <pointfunction.fxh>",
               "float3 p = "+ subpoint.Interface.FunctionCall("tri").Replace("TriPoint::","")
               );
                }

                // If compilation fails, ShaderInstance stays null and Initialize skips drawing
                // until a later invalidation compiles successfully.
                var eff = ShaderManager.Instance.GetHostShader(Container.NodeId, ShaderHostPath, code,macros.ToArray());
                if (eff.IsCompiled) {
                    ShaderInstance = new EffectInstance(RenderContext.Device, eff);
                }
            }
        }

        /// <summary>
        /// Reassigning the same geometry keeps the cached layout; a different one, including null,
        /// disposes it so Initialize revalidates against the new vertex format.
        /// </summary>
        public void AssignGeometry(IDxGeometry geometry) {
            if (this.geometry != geometry && layout != null) {
                layout.Dispose();
                layout = null;
            }
            this.geometry = geometry;
        }
        private void ResetLayout() {
            if (layout != null) {
                layout.Dispose();
                layout = null;
            }
        }
        public void Initialize(RenderContext context, FeralTic.DX11.Resources.DX11StructuredBuffer positionBuffer, FeralTic.DX11.Resources.DX11StructuredBuffer normalsBuffer, FeralTic.DX11.Resources.DX11StructuredBuffer indexBuffer) {
            // Returns without drawing if no geometry was assigned or the effect did not compile.
            if ((geometry == null)||(ShaderInstance==null)) {
                return;
            }
            // Stages are cleared before the technique is selected, so no shader left from earlier
            // work stays bound.
            context.ClearPipelineStages();
            ShaderInstance.SelectTechnique("Process");
            
                if (subdisplacer.Interface != null) {
                    subdisplacer.Interface.Apply(ShaderInstance);
                }
                if (subpoint.Interface != null) {
                    subpoint.Interface.Apply(ShaderInstance);
                }
            
            // The layout is validated once against pass 0 and then cached; it is rebuilt after
            // the shader recompiles or the geometry changes.
            if (layout==null) {
                geometry.ValidateLayout(ShaderInstance.GetPass(0).Description.Signature, ref  layout);
            }
            geometry.Bind(context, layout);

            // Geometry is submitted as three-control-point patches rather than as a triangle list.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith3ControlPoints;
            
            ShaderInstance.ApplyPass(context, 0);
            // The UAVs start at slot 1, so the buffers sit at u1, u2 and u3; initial counts 0, -1,
            // 0 reset the hidden counters of the position and index buffers and keep the normals
            // buffer's counter unchanged.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, new[] { positionBuffer.UnorderedView, normalsBuffer.UnorderedView, indexBuffer.UnorderedView }, new int[] { 0, -1, 0 });

            geometry.Draw(context);

            // Reapplies the render target stack once the draw that wrote through the UAVs has
            // finished.
            context.RenderTargetStack.Apply();
        }
        
        public void Dispose() {
            if (ShaderInstance != null)
                ShaderInstance.Dispose();
        }
    }
}
