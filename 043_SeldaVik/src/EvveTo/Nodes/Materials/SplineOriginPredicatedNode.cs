/*
 * Builds spline control points on the GPU from a filtered set of roots supplied by an
 * IFilteredPositionBuffer, whose IDLookupBuffer sizes the indirect dispatch and is bound as
 * SPLINEROOTIDBUFFER. Instead of a variable cache, Update selects the technique by name and sets
 * each variable by semantic on every run. The EffectInstance exists only while a sub-shader is
 * connected: CompileShader builds it when a sub-shader arrives or changes, and disconnecting the
 * sub-shader disposes it. The updated flag, cleared by OnBeginFrame, limits the dispatch to one
 * per frame, and Dispose detaches every event handler the node attaches.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name="SplinesBuilder", Category = "Splines", SubCategory = "Origin.Predicated", SystemName = "flt.dx11.sg.spl.cspredicated")]
    public class SplineOriginPredicatedNode : ISceneGraphNodeInstance, SeldaVik.DX11.SceneGraph.ISplineGeometryObject, SeldaVik.Core.IBinarySerializable
    {
        SeldaVik.DX11.SceneGraph.ISubShaderScriptObject subshader;
        private ISceneGraphNodeContainer Container { get; set; }
        private FeralTic.DX11.RenderContext RenderContext { get; set; }
        SeldaVik.API.INodeParameter<int> splinecount;
        SeldaVik.API.INodeParameter<int> ctrlpts;
        SeldaVik.API.INodeParameter<int> vps;
        SeldaVik.API.INodeParameter<bool> useradius;
        /// <summary>
        /// Root provider; its Update runs before its position, normal and ID buffers are read.
        /// </summary>
        SeldaVik.DX11.SceneGraph.IFilteredPositionBuffer geom;
        /// <summary>
        /// Created by CompileShader and disposed on sub-shader disconnect, so it is non-null only
        /// while subshader is set.
        /// </summary>
        FeralTic.DX11.EffectInstance instance;
        SeldaVik.Rendering.Splines.SplineOriginGenerator splines;

        /// <summary>
        /// Reset by OnBeginFrame and set at the end of Update, so repeated Update calls in one
        /// frame do the work once.
        /// </summary>
        bool updated;
        FeralTic.DX11.DX11Effect effect;

        /// <summary>
        /// Must run first: it sets Container and RenderContext and creates the parameters and
        /// generator that every later call relies on.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {            
            Container = container;
            ((SeldaVik.API.INodeContainer)Container).Context.OnBeginFrame += Context_OnBeginFrame;
            RenderContext = container.RenderContext;
            Container.BindInterface<SeldaVik.DX11.SceneGraph.ISplineGeometryObject>(this);
            Container.AddHandler<SeldaVik.DX11.SceneGraph.ISubShaderScriptObject>(false);
            Container.AddHandler<SeldaVik.DX11.SceneGraph.IFilteredPositionBuffer>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            splinecount = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Spline Count", 1);
            splinecount.ValueChanged += splinecount_ValueChanged;

            ctrlpts = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Control Points", 8);
            ctrlpts.ValueChanged += splinecount_ValueChanged;

            // Not resized on change; Update copies its value into VertexCountPerSpline each frame.
            vps = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Vertex Per Spline", 4);
            useradius = ((SeldaVik.API.INodeContainer)Container).CreateParameter("Use Radius", false);
            useradius.ValueChanged += useradius_ValueChanged;

            splines = new SeldaVik.Rendering.Splines.SplineOriginGenerator(container.RenderDevice);
            splines.SetResolution(ctrlpts.Value, splinecount.Value, useradius.Value);
        }

        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        void useradius_ValueChanged(object sender, EventArgs e)
        {
            splinecount_ValueChanged(sender, e);
        }

        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            splines.SetResolution(ctrlpts.Value, splinecount.Value, useradius.Value);
        }

        /// <summary>
        /// Skips entirely without a root provider and, past the per-frame check, skips the dispatch
        /// without an instance.
        /// </summary>
        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (geom == null) return;
            if (!updated)
            {
                geom.Update(parent, settings);
                splines.VertexCountPerSpline = vps.Value;
                if (instance != null)
                {
                    // The ID lookup buffer, not the position buffer, is what the indirect
                    // arguments are built from here.
                    splines.UpdateIndirectBuffers(RenderContext, geom.IDLookupBuffer);
                    // 1 / (ControlPointPerSpline - 1); for 8 control points this is 1/7.
                    var factor = (float)splines.ControlPointPerSpline;
                    factor -= 1.0f;
                    factor = 1.0f / factor;

                    // The technique is selected before the variables are set and before ApplyPass,
                    // which applies pass 0 of the selected technique.
                    if (!splines.UseRadius)
                    {
                        instance.SelectTechnique("Process");                        
                    }
                    else
                    {                        
                        instance.SelectTechnique("ProcessRadius");
                        // The radius output is set only on the radius technique.
                        instance.SetBySemantic("RWSPLINERADIUSBUFFER", splines.WriteRadius);
                    }

                    instance.SetBySemantic("RWSPLINEPOSITIONBUFFER", this.splines.WritePosition);
                    instance.SetBySemantic("SPLINEROOTIDBUFFER", this.geom.IDLookupBuffer.ShaderView);
                    instance.SetBySemantic("SPLINEROOTPOSITIONBUFFER", this.geom.PositionBuffer.ShaderView);
                    instance.SetBySemantic("SPLINEROOTDIRECTIONBUFFER", this.geom.NormalsBuffer.ShaderView);
                    instance.SetBySemantic("ROOTCOUNTERBUFFER", this.splines.CountBuffer.ShaderView);
                    instance.SetBySemantic("CONTROLPOINTSPERSPLINE", this.splines.ControlPointPerSpline);
                    instance.SetBySemantic("INVCONTROLPOINTSPERSPLINE", factor);
                    // No null check is needed: an instance exists only while a sub-shader is
                    // connected.
                    this.subshader.Apply(instance);
                    // The sub-shader values are applied before the pass so they are part of the
                    // state the dispatch uses.
                    this.instance.ApplyPass(RenderContext, 0);
                    this.RenderContext.Context.DispatchIndirect(this.splines.IndirectDispatchBuffer.ArgumentBuffer, 0);
                    // Unbinds the compute resources after the dispatch so the written buffers can
                    // be read by later stages.
                    RenderContext.CleanUpCS();
                    this.splines.Mark();
                }
            }
            // Set even without an instance, so the root provider is still updated only once per
            // frame.
            updated = true;
        }

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }

        public byte[] BinaryData
        {
            get
            {
                return this.effect?.ByteCode;
            }
        }

        /// <summary>
        /// Only the effect is restored; no instance is built here, so Update dispatches nothing
        /// until CompileShader creates one after a sub-shader connects or changes.
        /// </summary>
        public void LoadBinaryData(byte[] data)
        {
            this.effect = FeralTic.DX11.DX11Effect.LoadFromByteCode(data);
        }

        /// <summary>
        /// Called only after a sub-shader is set. Outside Debug mode it compiles the predicated
        /// host source; in Debug mode it reuses the effect already held, such as one from
        /// LoadBinaryData.
        /// </summary>
        private void CompileShader()
        {
            if (((SeldaVik.API.INodeContainer)Container).Context.AppMode != SeldaVik.Runtime.AppMode.Debug)
            {
                var code = SeldaVik.DX11.EffectManager.Instance.GetHostCode("splines.SplineCSOriginPredicated");
                this.effect = FeralTic.DX11.DX11Effect.CompileFromString(code, this.subshader.Handler);
            }
            
            // A failed compile leaves the previous instance in place.
            if (this.effect != null && this.effect.IsCompiled)
            {
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }
                this.instance = new FeralTic.DX11.EffectInstance(RenderContext.Device, this.effect);
                // The sub-shader binds its parameters to each new instance, which Apply in Update
                // depends on.
                this.subshader.Bind(this.instance, "", false);                
            }
        }

        /// <summary>
        /// Both interface checks run, so an object implementing both fills both slots.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IFilteredPositionBuffer)
            {
                this.geom = (SeldaVik.DX11.SceneGraph.IFilteredPositionBuffer)instance;
            }
            if (instance is SeldaVik.DX11.SceneGraph.ISubShaderScriptObject)
            {
                this.subshader = (SeldaVik.DX11.SceneGraph.ISubShaderScriptObject)instance;
                this.subshader.Changed += subshader_Changed;
                // Set before compiling so the template is in place when CompileShader reads the
                // handler.
                this.subshader.SetTemplate("splinecsroot.fxh");
                CompileShader();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IFilteredPositionBuffer)
            {
                this.geom = null;
            }
            if (instance is SeldaVik.DX11.SceneGraph.ISubShaderScriptObject)
            {
                if (this.subshader != null)
                {
                    this.subshader.Changed -= subshader_Changed;
                }
                this.subshader = null;
                // Disposing the instance here keeps the rule that an instance never outlives its
                // sub-shader.
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }
            }
        }

        public SeldaVik.Rendering.Splines.ISplineGenerator Splines
        {
            get { return this.splines; }
        }
        
        /// <summary>
        /// Undoes every subscription made in AssignContainer and on sub-shader connect, then
        /// releases the instance, the effect and, if disposable, the generator.
        /// </summary>
        public void Dispose()
        {
            if (Container != null)
            {
                ((SeldaVik.API.INodeContainer)Container).Context.OnBeginFrame -= Context_OnBeginFrame;
                Container.Sink.SubObjectConnected -= Sink_SubObjectConnected;
                Container.Sink.SubObjectDisconnected -= Sink_SubObjectDisconnected;
                splinecount.ValueChanged -= splinecount_ValueChanged;
                ctrlpts.ValueChanged -= splinecount_ValueChanged;
                useradius.ValueChanged -= useradius_ValueChanged;
            }
            if (this.subshader != null)
            {
                this.subshader.Changed -= subshader_Changed;
            }
            if (this.instance != null)
            {
                this.instance.Dispose();
                this.instance = null;
            }
            if (this.effect != null)
            {
                this.effect.Dispose();
            }
            var disposable = this.splines as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
   
}
