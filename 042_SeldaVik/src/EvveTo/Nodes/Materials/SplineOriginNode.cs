/*
 * Builds splines that grow from the vertices of a connected compute geometry. It binds that
 * geometry's positions and normals as root position and root direction buffers and dispatches a
 * compute shader into the buffers of a SplineOriginGenerator, which it exposes through
 * ISplineGeometryObject. Two sub-objects are needed: an IComputeGeometryObject for the roots and a
 * sub-shader script for the shader body, and either may connect or disconnect at any time. The
 * thread count is not computed on the CPU; the generator fills an indirect argument buffer from
 * the geometry positions, and the dispatch reads its group counts from there. A begin-frame flag
 * limits the work to once per frame.
 */
using System;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Rendering;
using SharpDX;
using EvveTo;
using SeldaVik.Rendering.Splines;
using SeldaVik.DX11.Interfaces;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name="SplineOrigin",Category="Splines",SubCategory="",SystemName="flt.dx11.sg.spl.csorig")]
    public class SplineOriginNode : ISceneGraphNodeInstance, ISplineGeometryObject, IBinaryPersistableNodeInstance
    {

        private ISubShaderScriptObject subshader;

        #region - Member -

        private INodeParameter<int> splinecount;
        private INodeParameter<int> ctrlpts;
        private INodeParameter<int> vps;
        private INodeParameter<bool> useradius;
        /// <summary>
        /// Source of root positions and normals; while it is null, Update returns at once.
        /// </summary>
        private IComputeGeometryObject geom;

        #endregion

        private IErrorPanel errorPanel;
        public SplineOriginNode(IErrorPanel errorPanel)
        {
            this.errorPanel = errorPanel;
        }

        
        private ISceneGraphNodeContainer Container { get; set; }
        private RenderContext RenderContext { get; set; }
        /// <summary>
        /// Cleared at frame start, so the geometry update and the dispatch run at most once per
        /// frame.
        /// </summary>
        private bool updated=false;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            RenderContext = container.RenderContext;

            Container.BindInterface<ISplineGeometryObject>(this);

            Container.AddHandler<ISubShaderScriptObject>(false);
            // A second handler slot, for compute geometry, next to the script slot.
            Container.AddHandler<IComputeGeometryObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);


            splinecount = Container.CreateParameter<int>("Spline Count", 1);
            splinecount.ValueChanged += new EventHandler(splinecount_ValueChanged);
            ctrlpts = Container.CreateParameter<int>("Control Points", 8);
            ctrlpts.ValueChanged += new EventHandler(splinecount_ValueChanged);
            vps = Container.CreateParameter<int>("Vertex Per Spline", 4);
            useradius = Container.CreateParameter<bool>("Use Radius", false);
            useradius.ValueChanged+=new EventHandler(useradius_ValueChanged);
            
            // Created with the default sizes of 8 control points and 1 spline, so the buffers
            // exist before any parameter changes.
            splines = new SplineOriginGenerator(container.RenderDevice);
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

        /// <summary>
        /// A change to any of the three sizing parameters reapplies all of them; Vertex Per Spline
        /// is read on Update instead.
        /// </summary>
        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            splines.SetResolution(ctrlpts.Value, splinecount.Value,useradius.Value);
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Returns before the flag is set, so when geometry connects later in a frame, the node
            // still runs in that same frame.
            if (geom == null)
            {
                return;
            }

            if (!updated)
            {

                DeviceContext context = RenderContext.Context;

                // The geometry is updated first, so its position and normal buffers are current
                // before they are read.
                geom.Update(parent, settings);


                splines.VertexCountPerSpline = vps.Value;
              
                if (instance != null && subshader != null)
                {
                    // Prepares the count and indirect argument buffers from the geometry
                    // positions. It must run before DispatchIndirect, which takes its group counts
                    // from that argument buffer at offset 0.
                    splines.UpdateIndirectBuffers(RenderContext,geom.Geometry.Vertices.PositionBuffer);

                    // With 8 control points this gives 1/7. No spline total is passed; the root
                    // count reaches the shader through ROOTCOUNTERBUFFER instead.
                    float invController = splines.ControlPointPerSpline - 1;
                    invController = 1f / invController;

                    if (!splines.UseRadius)
                    {
                        instance.SelectTechnique("Process");
                    }
                    else
                    {
                        instance.SelectTechnique("ProcessRadius");
                        instance.SetBySemantic("RWSPLINERADIUSBUFFER", splines.RadiusBuffer.UnorderedView);
                    }

                    instance.SetBySemantic("RWSPLINEPOSITIONBUFFER", splines.PositionBuffer.UnorderedView);

                    // The roots are bound as read-only shader views of the geometry buffers, while
                    // the outputs are unordered views that the shader writes.
                    instance.SetBySemantic("SPLINEROOTPOSITIONBUFFER", geom.Geometry.Vertices.PositionBuffer.ShaderView);
                    instance.SetBySemantic("SPLINEROOTDIRECTIONBUFFER", geom.Geometry.Vertices.NormalsBuffer.ShaderView);
                    instance.SetBySemantic("ROOTCOUNTERBUFFER", splines.CountBuffer.ShaderView);
                    instance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.ControlPointPerSpline);
                    instance.SetBySemantic("INVCONTROLPOINTSPERSPLINE", invController);

                    subshader.Apply(instance);
                    instance.ApplyPass(RenderContext, 0);
                    // Group counts come from the GPU argument buffer, so the CPU never needs the
                    // vertex count.
                    context.DispatchIndirect(splines.IndirectDispatchBuffer.ArgumentBuffer, 0);
                    RenderContext.CleanUpCS();
                    splines.Mark();
                }
            }
            // Set even when no script or effect is ready, so that case is retried only on the next
            // frame.
            updated = true;
        }

        #region - Impementation -

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }

        /// <summary>
        /// Persists the compiled bytecode so player mode can load it without compiling; null
        /// while no effect has been compiled or loaded.
        /// </summary>
        public byte[] PersistObject
        {
            get
            {
                return (byte[])effect?.ByteCode;
            }
        }
        /// <summary>
        /// Only stores the effect; the instance is built when CompileShader next runs, on script
        /// connect or change.
        /// </summary>
        public void LoadObject(byte[] data)
        {
            effect = DX11Effect.LoadFromByteCode(data);
        }

        /// <summary>
        /// Outside player mode the host code is recompiled with the script. In player mode the
        /// effect loaded by LoadObject is reused, and without one no instance is made.
        /// </summary>
        private void CompileShader()
        {
            if (Container.Context.AppMode != AppMode.Embedded)
            {
                string code = ShaderManager.Instance.GetShaderHostCode("splines.SplineCSOrigin");
                effect = DX11Effect.CompileFromString(code, subshader.Handler);
            }

            if (effect != null && effect.IsCompiled)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }
                instance = new EffectInstance(RenderContext.Device, effect);
                subshader.Bind(instance, "", false);
            }
        }

        /// <summary>
        /// The two checks are independent, so an object that implements both interfaces fills both
        /// slots.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                geom = (IComputeGeometryObject)instance;
            }
            if (instance is ISubShaderScriptObject)
            {
                subshader = (ISubShaderScriptObject)instance;
                subshader.Changed += new EventHandler(subshader_Changed);
                subshader.SetTemplate("splinecsroot.fxh");
                // Compiling on connect means that a script attached before the geometry already
                // has an effect ready.
                CompileShader();
            }
        }

        /// <summary>
        /// Clears whichever slots the object filled; the script is unsubscribed so its later
        /// changes no longer recompile here.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IComputeGeometryObject)
            {
                geom = null;
            }

            if (instance is ISubShaderScriptObject)
            {
                if (subshader != null)
                {
                    subshader.Changed -= subshader_Changed;
                }
                subshader = null;
            }
        }

        private EffectInstance instance;
        private SplineOriginGenerator splines;
        private DX11Effect effect;

        public ISplineGenerator Splines
        {
            get {
                return splines; }
        }
        #endregion

        /// <summary>
        /// Unhooks the frame event, then releases the instance, the effect and the generator.
        /// </summary>
        public void Dispose()
        {
            Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            if (instance != null)
            {
                instance.Dispose();
                instance = null;
            }
            if (effect != null)
            {
                effect.Dispose();
            }
            splines.Dispose();
        }
    }
}
