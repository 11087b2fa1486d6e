/*
 * Builds spline control points on the GPU from the vertices of a connected compute geometry,
 * running a compute shader at most once per frame and exposing the result through the Splines
 * property. AssignContainer registers the node, its parameters and the sub-object events, and
 * creates the SplineOriginGenerator; parameter changes resize it through SetResolution. Connecting
 * a sub-shader compiles the effect and rebuilds the EffectInstance with its EffectVariableCache,
 * while connecting a geometry stores it in geom. Update refreshes the geometry and, once an
 * instance exists, binds its position and normal buffers as spline roots, dispatches indirectly
 * and calls Mark. The updated flag, cleared by OnBeginFrame, keeps this work to one run per frame.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name="SplinesBuilder", Category = "Splines", SubCategory = "Origin", SystemName = "flt.dx11.sg.spl.csorig")]
    public class SplineOriginNode : ISceneGraphNodeInstance, SeldaVik.DX11.SceneGraph.ISplineGeometryObject, SeldaVik.Core.IBinarySerializable
    {
        /// <summary>
        /// Set and cleared by the sink events; its Handler feeds CompileShader, and Update lets it
        /// push its own values with Apply before each dispatch.
        /// </summary>
        SeldaVik.DX11.SceneGraph.ISubShaderScriptObject subshader;
        private ISceneGraphNodeContainer Container { get; set; }
        private FeralTic.DX11.RenderContext RenderContext { get; set; }
        /// <summary>
        /// A change to splinecount or ctrlpts resizes the generator through SetResolution; vps
        /// raises no event and is copied into VertexCountPerSpline on each Update instead.
        /// </summary>
        SeldaVik.API.INodeParameter<int> splinecount;
        SeldaVik.API.INodeParameter<int> ctrlpts;
        SeldaVik.API.INodeParameter<int> vps;
        /// <summary>
        /// Selects the ProcessRadius pass and the extra radius output buffer in Update.
        /// </summary>
        SeldaVik.API.INodeParameter<bool> useradius;
        /// <summary>
        /// Source of the spline roots; while it is null, Update does nothing at all.
        /// </summary>
        SeldaVik.DX11.SceneGraph.IComputeGeometryObject geom;
        FeralTic.DX11.EffectInstance instance;
        /// <summary>
        /// Resolves the shader variables by semantic and the two passes by technique name once per
        /// EffectInstance, so Update only sets values. It holds references into one instance, so it
        /// is rebuilt every time CompileShader or LoadBinaryData replaces the instance.
        /// </summary>
        private class EffectVariableCache
        {
            public EffectShaderResourceVariable SplineRootPositionBuffer;
            public EffectShaderResourceVariable SplineRootDirectionBuffer;
            public EffectShaderResourceVariable SplineCounterBuffer;
            public EffectUnorderedAccessViewVariable RWSplinePositionBuffer;
            public EffectUnorderedAccessViewVariable RWSplineRadiusBuffer;
            public EffectScalarVariable ControlPointPerSpline;
            public EffectScalarVariable InvControlPointPerSpline;
            public EffectPass Process;
            public EffectPass ProcessRadius;

            public EffectVariableCache(FeralTic.DX11.EffectInstance e)
            {
                SplineRootPositionBuffer = e.GetVariableBySemantic("SPLINEROOTPOSITIONBUFFER").AsShaderResource();
                SplineRootDirectionBuffer = e.GetVariableBySemantic("SPLINEROOTDIRECTIONBUFFER").AsShaderResource();
                SplineCounterBuffer = e.GetVariableBySemantic("ROOTCOUNTERBUFFER").AsShaderResource();
                RWSplinePositionBuffer = e.GetVariableBySemantic("RWSPLINEPOSITIONBUFFER").AsUnorderedAccessView();
                RWSplineRadiusBuffer = e.GetVariableBySemantic("RWSPLINERADIUSBUFFER").AsUnorderedAccessView();
                ControlPointPerSpline = e.GetVariableBySemantic("CONTROLPOINTSPERSPLINE").AsScalar();
                InvControlPointPerSpline = e.GetVariableBySemantic("INVCONTROLPOINTSPERSPLINE").AsScalar();
                // Pass 0 of each technique is cached; Update applies Process or ProcessRadius
                // depending on the generator's UseRadius flag.
                Process = e.Effect.GetTechniqueByName("Process").GetPassByIndex(0);
                ProcessRadius = e.Effect.GetTechniqueByName("ProcessRadius").GetPassByIndex(0);
            }
        }

        EffectVariableCache variableCache;
        SeldaVik.Rendering.Splines.SplineOriginGenerator splines;
        /// <summary>
        /// Must run before any other member, since every handler and Update use Container,
        /// RenderContext and the parameters created here.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {            
            Container = container;
            ((SeldaVik.API.INodeContainer)Container).Context.OnBeginFrame += Context_OnBeginFrame;
            RenderContext = container.RenderContext;
            Container.BindInterface<SeldaVik.DX11.SceneGraph.ISplineGeometryObject>(this);
            Container.AddHandler<SeldaVik.DX11.SceneGraph.ISubShaderScriptObject>(false);
            Container.AddHandler<SeldaVik.DX11.SceneGraph.IComputeGeometryObject>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            // With the defaults of 1 spline and 8 control points and radius off, the SetResolution
            // call at the end sizes the generator to 8 points for 1 spline.
            splinecount = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Spline Count", 1);
            splinecount.ValueChanged += splinecount_ValueChanged;

            ctrlpts = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Control Points", 8);
            ctrlpts.ValueChanged += splinecount_ValueChanged;

            vps = ((SeldaVik.API.INodeContainer)Container).CreateParameter<int>("Vertex Per Spline", 4);

            useradius = ((SeldaVik.API.INodeContainer)Container).CreateParameter("Use Radius", false);
            useradius.ValueChanged += useradius_ValueChanged;

            // Created after the parameters so that their default values can size it at once.
            splines = new SeldaVik.Rendering.Splines.SplineOriginGenerator(container.RenderDevice);
            splines.SetResolution(ctrlpts.Value, splinecount.Value, useradius.Value);
        }

        /// <summary>
        /// Cleared at the start of each frame and set by Update, so further Update calls in the
        /// same frame, such as from several parents, skip the dispatch.
        /// </summary>
        bool updated;
        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            updated = false;
        }

        /// <summary>
        /// The radius flag is a SetResolution argument too, so a toggle goes through the same
        /// resize path.
        /// </summary>
        void useradius_ValueChanged(object sender, EventArgs e)
        {
            splinecount_ValueChanged(sender, e);
        }

        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            splines.SetResolution(ctrlpts.Value,splinecount.Value, useradius.Value);
        }

        /// <summary>
        /// Order matters: the geometry is updated first so its buffers are current, then the
        /// indirect arguments, root buffers and constants are set, the sub-shader applies its
        /// values, the pass is applied, and only then the dispatch runs.
        /// </summary>
        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            // Returning here also leaves updated unchanged, so a geometry connected later in the
            // frame still gets its run.
            if (geom == null) return;
            if (!updated)
            {
                geom.Update(parent, settings);
                splines.VertexCountPerSpline = vps.Value;
                if (instance != null)
                {
                    // Runs before the count buffer and the indirect argument buffer are read
                    // below, and takes the root position buffer the dispatch will read from.
                    splines.UpdateIndirectBuffers(RenderContext, geom.Geometry.Vertices.PositionBuffer);                   
                    // factor is 1 / (ControlPointPerSpline - 1), the step between control points
                    // along a spline; with 8 control points it is 1/7, about 0.142857.
                    var factor = (float)splines.ControlPointPerSpline;
                    factor-=1.0f;
                    factor = 1.0f / factor;

                    this.variableCache.RWSplinePositionBuffer.Set(this.splines.WritePosition);
                    this.variableCache.SplineRootPositionBuffer.SetResource(this.geom.Geometry.Vertices.PositionBuffer.ShaderView);
                    this.variableCache.SplineRootDirectionBuffer.SetResource(this.geom.Geometry.Vertices.NormalsBuffer.ShaderView);
                    this.variableCache.SplineCounterBuffer.SetResource(this.splines.CountBuffer.ShaderView);
                    this.variableCache.ControlPointPerSpline.Set(this.splines.ControlPointPerSpline);
                    this.variableCache.InvControlPointPerSpline.Set(factor);
                    // Without a connected sub-shader its values are simply not applied; the cached
                    // variables are still set.
                    if (this.subshader != null)
                    {
                        this.subshader.Apply(this.instance);
                    }

                    // The radius output buffer is bound only on the radius path, so Process never
                    // needs it set.
                    if (!splines.UseRadius)
                    {
                        this.variableCache.Process.Apply(RenderContext);                        
                    }
                    else
                    {
                        this.variableCache.RWSplineRadiusBuffer.Set(this.splines.WriteRadius);
                        this.variableCache.ProcessRadius.Apply(RenderContext);
                        
                    }
                    // The thread-group counts come from offset 0 of the argument buffer on the GPU
                    // rather than from values computed here.
                    RenderContext.Context.DispatchIndirect(this.splines.IndirectDispatchBuffer.ArgumentBuffer, 0);
                    // Unbinds the compute stage resources, so the written spline buffers are not
                    // still held as unordered access views when later passes read them.
                    RenderContext.CleanUpCS();
                    this.splines.Mark();
                }
            }
            // Set even when no instance exists yet, so the geometry is still updated only once per
            // frame.
            updated = true;
        }

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }
        
        /// <summary>
        /// Holds the effect produced by compiling or by LoadBinaryData; BinaryData reads its byte
        /// code.
        /// </summary>
        FeralTic.DX11.DX11Effect effect;

        /// <summary>
        /// Serialises the compiled effect byte code; null while no effect has been compiled or
        /// loaded.
        /// </summary>
        public byte[] BinaryData
        {
            get
            {
                return this.effect?.ByteCode;
            }
        }

        /// <summary>
        /// Restores the effect from stored byte code and rebuilds the instance and variable cache
        /// without compiling; it uses RenderContext, so it needs AssignContainer to have run.
        /// </summary>
        public void LoadBinaryData(byte[] data)
        {
            this.effect = FeralTic.DX11.DX11Effect.LoadFromByteCode(data);
            this.instance = new FeralTic.DX11.EffectInstance(this.RenderContext.Device, this.effect);
            this.variableCache = new EffectVariableCache(this.instance);
        }

        /// <summary>
        /// Outside Debug mode the effect is compiled from the host source with the sub-shader's
        /// handler; in Debug mode the effect already held, for instance from LoadBinaryData, is
        /// used. The instance and cache are replaced only when that effect is compiled, so a failed
        /// compile keeps the last working instance running.
        /// </summary>
        private void CompileShader()
        {
            if (((SeldaVik.API.INodeContainer)Container).Context.AppMode != SeldaVik.Runtime.AppMode.Debug)
            {
                var code = SeldaVik.DX11.EffectManager.Instance.GetHostCode("splines.SplineCSOrigin");
                this.effect = FeralTic.DX11.DX11Effect.CompileFromString(code, this.subshader.Handler);
            }
            if (this.effect != null && this.effect.IsCompiled)
            {
                if (this.instance != null)
                {
                    // The old instance is released before the new one is created so that only one
                    // exists at a time.
                    this.instance.Dispose();
                    this.instance = null;
                }
                this.instance = new FeralTic.DX11.EffectInstance(RenderContext.Device, this.effect);
                // Binding lets the sub-shader attach its parameters to the new instance before the
                // cache resolves the variables.
                this.subshader.Bind(this.instance, "", false);
                this.variableCache = new EffectVariableCache(this.instance);
            }
        }

        /// <summary>
        /// One object may implement both interfaces, so both checks run independently.
        /// </summary>
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeGeometryObject)
            {
                this.geom = (SeldaVik.DX11.SceneGraph.IComputeGeometryObject)instance;
            }
            if (instance is SeldaVik.DX11.SceneGraph.ISubShaderScriptObject)
            {
                this.subshader = (SeldaVik.DX11.SceneGraph.ISubShaderScriptObject)instance;
                this.subshader.Changed += subshader_Changed;
                // The template is set before compiling so CompileShader builds from it.
                this.subshader.SetTemplate("splinecsroot.fxh");
                CompileShader();
            }
        }

        /// <summary>
        /// Only the references are dropped; the instance and effect stay alive until CompileShader
        /// replaces them or Dispose runs.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeGeometryObject)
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
            }
        }

        /// <summary>
        /// Exposed as the generator interface; the same object is resized and written by this node.
        /// </summary>
        public SeldaVik.Rendering.Splines.ISplineGenerator Splines
        {
            get { return this.splines; }
        }
        
        /// <summary>
        /// Releases the GPU objects this node owns and detaches the begin-frame handler; the
        /// generator is disposed only if it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            if (Container != null)
            {
                ((SeldaVik.API.INodeContainer)Container).Context.OnBeginFrame -= Context_OnBeginFrame;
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
            IDisposable disposableSplines = this.splines as IDisposable;
            if (disposableSplines != null)
            {
                disposableSplines.Dispose();
            }
        }
    }
   
}
