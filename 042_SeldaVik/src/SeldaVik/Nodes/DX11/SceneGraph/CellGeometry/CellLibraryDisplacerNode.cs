/*
 * Base for cell vertex displacers that run a compute shader over a position buffer.
 * AssignContainer binds ICell2dVertexDisplacer and creates the enabled toggle, the default amount
 * and the normal parameters. It also sets up a CellDisplaceLibraryHandler whose rebuild requests
 * recompile, calls Initialized for derived setup, and compiles right away when DefaultDisplace is
 * true. CompileShader builds the host shader from handler-processed code plus macros and keeps an
 * EffectInstance only when compilation succeeds. Displace binds buffers and parameters, lets the
 * handler apply its values and dispatches over the position count. The compiled bytecode can be
 * persisted and loaded back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.DX11.Rendering.GeoStruct;
using SeldaVik.DX11;
using SeldaVik.Runtime;
using SharpDX;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.DX11.SceneGraph.CellGeometry
{
    public abstract class CellLibraryDisplacerNode  : ISceneGraphNodeInstance, ICell2dVertexDisplacer, IBinaryPersistableNodeInstance
    {
        private DX11Effect effect = null;
        private CellDisplaceLibraryHandler handlers;

        protected INodeParameter<Boolean> enabled;
        private INodeParameter<Single> defaultamount;

        private INodeParameter<Vector3> norm;

        /// <summary>
        /// Appended to "modifiers.cells." to form the host path; for example, DisplaceVertex gives
        /// modifiers.cells.DisplaceVertex.
        /// </summary>
        protected abstract String ShaderHostName
        {
            get;

        }

        protected abstract Boolean AllowDirection
        {
            get;
        }

        protected abstract Boolean AllowOperator
        {
            get;
        }


        protected abstract void PrepareShader();



        protected ISceneGraphNodeContainer Container { get; private set; }
        protected RenderContext RenderContext { get; private set; }

        protected EffectInstance ShaderInstance { get; private set; }

        /// <summary>
        /// When true, the shader compiles at assignment even if the library handler has no
        /// displacer.
        /// </summary>
        protected virtual Boolean DefaultDisplace 
        {
            get { return true; }
        }

        private String ShaderHostPath
        {
            get
            {
                return "modifiers.cells." + ShaderHostName;
            }
        }

        private String GetHostCode()
        {
            return ShaderManager.Instance.GetShaderHostCode(this.ShaderHostPath);
        }

        /// <summary>
        /// Empty by default; CompileShader places these macros ahead of the ones the handler
        /// produces.
        /// </summary>
        protected virtual ShaderMacro[] AdditionalMacros
        {
            get { return new ShaderMacro[0]; }
        }

        /// <summary>
        /// Called after the base parameters and the handler exist but before the first compile, so
        /// parameters created by derived classes already exist when the shader is built.
        /// </summary>
        protected virtual void Initialized()
        {

        }

        /// <summary>
        /// Called in Displace after the shader stages are cleared and before the base semantics are
        /// set.
        /// </summary>
        protected virtual void PrepareModify(RenderContext context, DX11StructuredBuffer initial, DX11StructuredBuffer writeBuffer)
        {
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.BindInterface<ICell2dVertexDisplacer>(this);

            this.enabled = container.PresetEnabledToggle(true);

            this.defaultamount = this.Container.CreateParameter<Single>("Default Amount", 1f);

            this.norm = 
                this.Container.CreateParameter<Vector3>("Normal",
                    new Vector3(0f, 0f, -1f));

            this.RenderContext = container.RenderContext;

            handlers = new CellDisplaceLibraryHandler(container);
            handlers.RebuildRequested += new EventHandler(InvalidateRequest);

            Initialized();

            if (DefaultDisplace)
            {
                CompileShader();
            }
        }

        private void InvalidateRequest(object sender, EventArgs e)
        {
            CompileShader();
        }

        protected void CompileShader()
        {
            // In embedded mode nothing compiles, and ShaderInstance can then come only from
            // LoadObject.
            if (Container.Context.AppMode == AppMode.Embedded) return;
            // The old instance is disposed first, so a failed or skipped compile leaves
            // ShaderInstance null and Displace returns false.
            if (this.ShaderInstance != null)
            {
                this.ShaderInstance.Dispose();
                this.ShaderInstance = null;
            }

            // With no displacer in the handler and DefaultDisplace false, no shader is built.
            if (handlers.HasDisplacer || DefaultDisplace)
            {
                List<ShaderMacro> macros = new List<ShaderMacro>();
                macros.AddRange(this.AdditionalMacros);


                String location = this.GetHostCode();

                // Item1 is the processed shader code and Item2 holds the macros the handler adds
                // for it.
                var code = this.handlers.ProcessCode(location);
                macros.AddRange(code.Item2);
                // The shader is requested under this node's id together with the host path, code
                // and the combined macro list.
                this.effect = ShaderManager.Instance.GetHostShader(this.Container.NodeId, this.ShaderHostPath,
                                                                    code.Item1, macros.ToArray());

                if (this.effect.IsCompiled)
                {
                    this.ShaderInstance = new EffectInstance(this.RenderContext.Device, effect);
                }
            }
        }

        public void Dispose()
        {
            this.handlers.Dispose();
        }

        public Boolean Displace(RenderContext context, DX11StructuredBuffer readposition, DX11StructuredBuffer writeposition)
        {
            // Both early exits return false, so callers such as the displaced cell builder do not
            // mark their output as displaced.
            if (this.ShaderInstance == null) return false; if (this.enabled.Value == false) return false;

            // Clears stages left by earlier work before this pass binds its own resources.
            this.RenderContext.ClearShaderStages();

            this.PrepareModify(context, readposition, writeposition);



            // Read and write buffers are bound separately; the element count of the read buffer
            // sets both POSITIONCOUNT and the dispatch size.
            this.ShaderInstance.SetBySemantic("FIXEDDISPLACEAMOUNT", this.defaultamount.Value);
            this.ShaderInstance.SetBySemantic("POSITIONCOUNT", readposition.ElementCount);
            this.ShaderInstance.SetBySemantic("POSITIONBUFFER", readposition.ShaderView);
            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", writeposition.UnorderedView);
            this.ShaderInstance.SetBySemantic("NORMALDIRECTION", this.norm.Value);

            // The handler's values are applied after the base semantics and before the pass is
            // applied.
            this.handlers.Apply(this.ShaderInstance);



            this.ShaderInstance.ApplyPass(context, 0);



            // Dispatches over the read buffer's element count with a group size of 64.
            context.DispatchX(readposition.ElementCount, 64);

            // Unbinds compute resources once the dispatch is issued.
            context.CleanUpCS();

            return true;
        }




        public Byte[] PersistObject
        {
            // Returns the bytecode of the effect that was last compiled or loaded.
            get { return (Byte[])effect.ByteCode; }
        }

        public void LoadObject(Byte[] data)
        {
            // Builds the effect from stored bytecode without compiling; besides CompileShader,
            // this is the only place ShaderInstance is set.
            this.effect = DX11Effect.LoadFromByteCode(data);
            this.ShaderInstance = new EffectInstance(this.RenderContext.Device, effect);
        }
    }
}
