/*
 * Generates spline control points on the GPU from root positions and directions supplied by a
 * connected filtered position buffer. The sink accepts two kinds of child object. The
 * IFilteredPositionBuffer gives root IDs, positions and normals, and the sub-shader script object
 * supplies code that is compiled into the effect. Each frame, Update first updates the root
 * source. It then has the generator refresh its indirect buffers from the ID lookup buffer and
 * dispatches the compute pass indirectly, so the group count is read from a GPU buffer. Parameter
 * changes resize the generator, and each sub-shader change recompiles the effect.
 */
using SeldaVik.Runtime;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Diagnostics;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Rendering.Splines;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SplineOrigin", SystemName = "flt.dx11.sg.spl.cspredicated", Category = "Splines", SubCategory = "Predicated")]
    public class SplineOriginPredicatedNode : ISceneGraphNodeInstance , ISplineGeometryObject , IBinaryPersistableNodeInstance 
    {

        ISubShaderScriptObject subshader;     
        INodeParameter<int> splinecount;        
        INodeParameter<int> ctrlpts;
        INodeParameter<int> vps;
        INodeParameter<bool> useradius;
        /// <summary>
        /// Root source. While it is null, Update returns without doing anything.
        /// </summary>
        IFilteredPositionBuffer geom;

        IErrorPanel errorPanel;

        EffectInstance instance;
        SplineOriginGenerator splines;

        private DX11Effect effect;

        #region container_events

        private ISceneGraphNodeContainer Container
        {
            get;
            set;
        }

        private RenderContext RenderContext
        {
            get;
            set;
        }

        /// <summary>
        /// The error panel is the only constructor argument and is kept in a field.
        /// </summary>
        public SplineOriginPredicatedNode(IErrorPanel errorPanel)
        {
            this.errorPanel = errorPanel;
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
                      
            this.Container = container;
            // Lets Context_OnBeginFrame clear the updated flag at the start of each frame.
            this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.RenderContext = container.RenderContext;
            this.Container.BindInterface<ISplineGeometryObject>(this);
            this.Container.AddHandler<ISubShaderScriptObject>(false);
            // Second accepted child kind: the root geometry consumed in Update.
            this.Container.AddHandler<IFilteredPositionBuffer>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.splinecount = this.Container.CreateParameter<int>("Spline Count", 1);
            this.splinecount.ValueChanged += new EventHandler(splinecount_ValueChanged);

            this.ctrlpts = this.Container.CreateParameter<int>("Control Points", 8);
            // The control point and spline count parameters share one resize handler. The vertex
            // count is read in Update instead.
            this.ctrlpts.ValueChanged += new EventHandler(splinecount_ValueChanged);
            
            this.vps = this.Container.CreateParameter<int>("Vertex Per Spline", 4);

            this.useradius = this.Container.CreateParameter<bool>("Use Radius", false);
            // Toggling radius also resizes, because SetResolution takes the radius flag as its
            // third argument.
            this.useradius.ValueChanged += new EventHandler(useradius_ValueChanged);
            this.splines = new SplineOriginGenerator(container.RenderDevice);
            this.splines.SetResolution(this.ctrlpts.Value, this.splinecount.Value, this.useradius.Value);
        }

        

        /// <summary>
        /// True once Update has run in the current frame.
        /// </summary>
        private bool updated = false;
        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        void useradius_ValueChanged(object sender, EventArgs e)
        {
            this.splinecount_ValueChanged(sender, e);
        }

        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            this.splines.SetResolution(this.ctrlpts.Value, this.splinecount.Value, this.useradius.Value);
        }
        void Sink_SubObjectConnected(object instance)
        {
            // Both checks run independently, so an object implementing both interfaces fills both
            // fields.
            if (instance is IFilteredPositionBuffer)
            {
                this.geom = instance as IFilteredPositionBuffer;
            }

            if (instance is ISubShaderScriptObject)
            {
                this.subshader = instance as ISubShaderScriptObject;
                this.subshader.Changed += new EventHandler(subshader_Changed);
                // The template is set before compiling, and CompileShader then uses this
                // sub-shader's handler.
                this.subshader.SetTemplate("splinecsroot.fxh");
                this.CompileShader();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IFilteredPositionBuffer)
            {
                this.geom = null;
            }

            if (instance is ISubShaderScriptObject)
            {
                // Unhooking Changed stops a detached sub-shader from triggering recompiles.
                if (this.subshader != null) this.subshader.Changed -= new EventHandler(subshader_Changed);
                this.subshader = null;

            }
        }

        #endregion container_events



        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // With no root source this returns before the flag is set, so the next call in the
            // same frame checks again.
            if (this.geom == null) return;

            if (!this.updated)
            {

                // The root source is updated first, so its ID, position and normal buffers hold
                // this frame's data before they are bound below.
                this.geom.Update(parent, settings);

                // Copied on every frame because the vertex parameter has no change handler.
                this.splines.VertexCountPerSpline = this.vps.Value;

                if (this.instance != null && this.subshader != null)
                {
                    // Refreshes the generator's indirect buffers from the root ID lookup buffer.
                    // DispatchIndirect below reads its arguments from one of them.
                    this.splines.UpdateIndirectBuffers(this.RenderContext, this.geom.IDLookupBuffer);
                    
                    // Step between control points along one spline. With 8 points, t = 1/7. With a
                    // single point the float division gives infinity.
                    float t = this.splines.ControlPointPerSpline - 1;
                    t = 1f / t;

                    // The flag comes from the generator, as last passed to SetResolution. The
                    // radius buffer is bound only for the ProcessRadius technique.
                    if (!this.splines.UseRadius)
                    {
                        this.instance.SelectTechnique("Process");
                    }
                    else
                    {
                        this.instance.SelectTechnique("ProcessRadius");
                        this.instance.SetBySemantic("RWSPLINERADIUSBUFFER", this.splines.RadiusBuffer.UnorderedView);
                    }

                    this.instance.SetBySemantic("RWSPLINEPOSITIONBUFFER", this.splines.PositionBuffer.UnorderedView);
                    this.instance.SetBySemantic("SPLINEROOTIDBUFFER", this.geom.IDLookupBuffer.ShaderView);
                    this.instance.SetBySemantic("SPLINEROOTPOSITIONBUFFER", this.geom.PositionBuffer.ShaderView);
                    this.instance.SetBySemantic("SPLINEROOTDIRECTIONBUFFER", this.geom.NormalsBuffer.ShaderView);                    
                    this.instance.SetBySemantic("ROOTCOUNTERBUFFER", this.splines.CountBuffer.ShaderView);
                    this.instance.SetBySemantic("CONTROLPOINTSPERSPLINE", this.splines.ControlPointPerSpline);
                    this.instance.SetBySemantic("INVCONTROLPOINTSPERSPLINE", t);

                    // The order here is: sub-shader values, then the pass, then the indirect
                    // dispatch, then compute cleanup.
                    this.subshader.Apply(this.instance);
                    
                    this.instance.ApplyPass(this.RenderContext, 0);

                    // The group count is read from the argument buffer at byte offset 0, not
                    // computed on the CPU.
                    this.RenderContext.Context.DispatchIndirect(this.splines.IndirectDispatchBuffer.ArgumentBuffer, 0);

                    this.RenderContext.CleanUpCS();
                    // Mark is only reached after a dispatch.
                    this.splines.Mark();
                }
            }

            // Reached only while a root source exists. It is set even when no shader was ready to
            // dispatch.
            this.updated = true;
        }

        private void subshader_Changed(object sender, EventArgs e)
        {
            this.CompileShader();
        }

        #region persistence

        public byte[] PersistObject
        {
            get
            {				
                // Null while no effect has been compiled or loaded yet.
                return this.effect?.ByteCode;
            }
        }

        public void LoadObject(byte[] data)
        {
            // Only stores the effect. The instance is built when a sub-shader connects and
            // CompileShader runs.
            this.effect = DX11Effect.LoadFromByteCode(data);
        }
        #endregion pesistence

        #region Shader Compilation

        private void CompileShader()
        {
            // Outside embedded mode the host code is compiled with the sub-shader's handler. In
            // embedded mode the effect from LoadObject is kept.
            if (this.Container.Context.AppMode != AppMode.Embedded)
            {
                string srcCode = ShaderManager.Instance.GetShaderHostCode("splines.SplineCSOriginPredicated");
                this.effect = DX11Effect.CompileFromString(srcCode, this.subshader.Handler);
            }

            // The null check covers embedded mode when nothing was loaded. In that case the
            // existing instance is left in place.
            if (this.effect != null && this.effect.IsCompiled)
            {
                if (this.instance != null)
                {
                    // The previous instance is disposed before it is replaced.
                    this.instance.Dispose();
                    this.instance = null;
                }
                this.instance = new EffectInstance(this.RenderContext.Device, this.effect);
                this.subshader.Bind(this.instance, "", false);
            }
        }

        #endregion Shader Compilation

        public ISplineGenerator Splines
        {
            get { return this.splines; }
        }


        /// <summary>
        /// Unhooks the frame and sink events and the sub-shader handler, then releases the
        /// instance, the effect and, if it is disposable, the generator. The parameter change
        /// handlers stay subscribed.
        /// </summary>
        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
                this.Container.Sink.SubObjectConnected -= new SubObjectConnectionDelegate(Sink_SubObjectConnected);
                this.Container.Sink.SubObjectDisconnected -= new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            }
            if (this.subshader != null) this.subshader.Changed -= new EventHandler(subshader_Changed);
            if (this.instance != null)
            {
                this.instance.Dispose();
                this.instance = null;
            }
            if (this.effect != null) this.effect.Dispose();
            // The generator is disposed only when it implements IDisposable.
            IDisposable disposableSplines = this.splines as IDisposable;
            if (disposableSplines != null) disposableSplines.Dispose();
        }
    }
}
