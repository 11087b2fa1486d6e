/*
 * Base class for scene graph nodes that draw a connected geometry as 3-control-point patches
 * through a generated effect that writes positions, normals and indices into structured buffers
 * via unordered access views. The effect source is the EffectManager host code named by the
 * subclass's ShaderHostName, with the connected displacer and point sub-shaders spliced into its
 * placeholders, and either handler's InvalidateRequest recompiles it. AssignGeometry sets the
 * geometry; Initialize then validates and caches the input layout, binds everything and draws
 * once. Subclasses hook in through Initialized, which runs at the end of AssignContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;


namespace SeldaVik.Patches.DX11
{
    public abstract class AbstractHybridGeneratorNode : ISceneGraphNodeInstance, IHybridInitializer
    {
        /// <summary>
        /// Supplied by subclasses; it forms the last part of the host path, so a name "X" gives
        /// "modifiers.hybrid.X".
        /// </summary>
        protected abstract string ShaderHostName { get; }
        protected ISceneGraphNodeContainer Container
        {
            get;
            private set;
        }

        protected RenderContext RenderContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Merged from the binders of both connected sub-shaders; it is rebuilt with each new
        /// ShaderInstance and applied in Initialize.
        /// </summary>
        FunctionBinder functionBinder;
        protected GenericHandler<DisplaceFunctionBuilder> subdisplacer;
        protected GenericHandler<TrianglePointBuilder> subpoint;
        protected EffectInstance ShaderInstance { get; private set; }

        private string ShaderHostPath
        {
            get { return "modifiers.hybrid." + ShaderHostName; }
        }

        private string GetHostCode()
        {
            return EffectManager.Instance.GetHostCode(ShaderHostPath);
        }

        protected virtual void Initialized()
        {

        }

        protected virtual void OnSubObjectConnect(object instance)
        {
        }
        protected virtual void OnSubObjectDisconnect(object instance)
        {
        }

        protected virtual bool AllowPoint
        {
            get { return true; }
        }

        /// <summary>
        /// Handlers are created before Initialized runs, so subclasses can rely on subdisplacer and
        /// subpoint existing there.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IHybridInitializer>(this);
            RenderContext = container.RenderContext;

            subdisplacer = new GenericHandler<DisplaceFunctionBuilder>(container);
            subdisplacer.InvalidateRequest += InvalidateRequest;
            subpoint = new GenericHandler<TrianglePointBuilder>(container);
            subpoint.InvalidateRequest += InvalidateRequest;
            Initialized();
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        /// <summary>
        /// The layout is dropped along with the instance because it was validated against the old
        /// pass signature. Nothing is compiled without a displacer, which leaves ShaderInstance
        /// null and makes Initialize return early.
        /// </summary>
        private void CompileShader()
        {
            if (layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            if (ShaderInstance != null)
            {
                ShaderInstance.Dispose();
                ShaderInstance = null;
            }

            if (subdisplacer.Interface != null)
            {
              var macros = new List<SharpDX.Direct3D.ShaderMacro>();
              var code = GetHostCode();
                    var include = "";

                    if (subdisplacer.Interface != null)
                    {
                        include += subdisplacer.Interface.IncludeCode;
                        macros.Add(new SharpDX.Direct3D.ShaderMacro("USE_DISPLACER", "1"));
                    }

                    if (subpoint.Interface != null)
                    {
                        include += subpoint.Interface.IncludeCode;
                        include += subpoint.Interface.HiddenCbufferCode;
                    }

                    // All include code is spliced in at one placeholder, displacer first, then the
                    // point builder's include and hidden constant buffer code.
                    code = code.Replace("#include <subshaders.fxh>", include);
                    
                    if (subdisplacer.Interface != null)
                    {
                        // The placeholder becomes a call that assigns the displacer's result to
                        // dispamount from p, n and iv.
                        code = code.Replace("#include <dispfunction.fxh>", "dispamount = " + subdisplacer.Interface.FunctionName + "(p,n,iv);");
                    }

                    if (subpoint.Interface != null)
                    {
                        macros.Add(new SharpDX.Direct3D.ShaderMacro("USE_POINT", "1"));
                        macros.Add(new SharpDX.Direct3D.ShaderMacro("INCLUDER", "1"));
                        // The point call is prefixed with "float3 p = " and has "TriPoint::"
                        // removed; a call text "TriPoint::F(tri)" would become "float3 p =
                        // F(tri)".
                        code = code.Replace("#include <pointfunction.fxh>", "float3 p = " + subpoint.Interface.FunctionCall("tri").Replace("TriPoint::", ""));
                    }

                    // Compiled under this node's id and host path with USE_DISPLACER and, when a
                    // point builder is connected, USE_POINT and INCLUDER defined.
                    var e = EffectManager.Instance.GetHostEffect(Container.NodeId, this.ShaderHostPath,  code, macros.ToArray());

                // A failed compile leaves ShaderInstance null, so Initialize draws nothing until a
                // later recompile succeeds.
                if (e.IsCompiled)
                {
                    ShaderInstance = new EffectInstance(RenderContext.Device, e);
                    // A handler without an interface contributes FunctionBinder.Empty to the
                    // merge.
                    functionBinder = FunctionBinder.Merge(this.subdisplacer.HasInterface ? this.subdisplacer.Interface.CreateBinder(ShaderInstance) : FunctionBinder.Empty,this.subpoint.HasInterface ? this.subpoint.Interface.CreateBinder(ShaderInstance) : FunctionBinder.Empty);
                }
            }
        }

        IDxGeometry geometry = null;

        InputLayout layout = null;

        /// <summary>
        /// The cached layout is released only when a different geometry arrives, so reassigning the
        /// same one keeps it.
        /// </summary>
        public void AssignGeometry(IDxGeometry geometry)
        {
            if (this.geometry != geometry && layout != null)
            {
                layout.Dispose();
                layout = null;
            }
            this.geometry = geometry;
        }

        /// <summary>
        /// Requires both a geometry and a compiled instance, otherwise it returns without touching
        /// the pipeline. Stages are cleared first so no state from earlier passes leaks into this
        /// draw.
        /// </summary>
        public void Initialize(RenderContext context, DX11StructuredBuffer positionBuffer, DX11StructuredBuffer normalsBuffer, DX11StructuredBuffer indexBuffer)
        {
            if (geometry == null) return;
            if (ShaderInstance == null) return;
            context.ClearPipelineStages();
            ShaderInstance.SelectTechnique("Process");
            functionBinder.Apply(ShaderInstance, geometry);
            // Layout is validated once and cached until AssignGeometry sets a different geometry or
            // the shader recompiles.
            if (layout == null)
            {
                geometry.ValidateLayout(ShaderInstance.GetPass(0).Description.Signature, ref layout);
            }
            geometry.Bind(context, layout);
            // The geometry is drawn as patches of 3 control points, so the Process pass must
            // accept that patch input.
            context.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith3ControlPoints;
            this.ShaderInstance.ApplyPass(context, 0);
            // The three views go to slots 1 to 3; initial counts of 0 reset the position and index
            // buffer counters, while -1 keeps the normals buffer's current counter.
            context.Context.OutputMerger.SetUnorderedAccessViews(1, new[] { positionBuffer.UnorderedView, normalsBuffer.UnorderedView, indexBuffer.UnorderedView }, new[] { 0, -1, 0 });
            geometry.Draw(context);
            // Restores the render targets that binding the unordered access views displaced.
            context.RenderTargetStack.Apply();
        }


        public void Dispose()
        {
            if (ShaderInstance != null) ShaderInstance.Dispose();

        }
    }
}
