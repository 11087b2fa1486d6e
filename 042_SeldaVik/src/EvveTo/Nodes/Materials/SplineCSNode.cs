/*
 * Runs a compute shader that writes spline control point positions into GPU buffers owned by a
 * WriteableSplineGenerator, with radii and previous positions as options, and exposes that
 * generator to other nodes through ISplineGeometryObject. AssignContainer wires the frame,
 * parameter and sub-object events. A connected sub-shader script supplies the shader body, and
 * each connect or script change recompiles the effect and rebuilds the EffectInstance. Update
 * binds buffers and constants and dispatches, guarded by a flag that the begin-frame event clears.
 * The effect bytecode can be persisted and reloaded, so Embedded mode can skip compilation.
 */
using System;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Rendering;
using SharpDX;
using EvveTo;
using SeldaVik.Rendering.Splines;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SplineCS", Category = "Splines", SubCategory = "", SystemName = "flt.dx11.sg.spl.cs")]
    public class SplineSubMaterialNode : ISceneGraphNodeInstance, ISplineGeometryObject, IBinaryPersistableNodeInstance
    {

        /// <summary>
        /// Null until a sub-shader script connects; while it is null Update issues no GPU work.
        /// </summary>
        private ISubShaderScriptObject subshader;

        #region - Member -

        private INodeParameter<int> splinecount;
        private INodeParameter<int> ctrlpts;
        private INodeParameter<int> vps;
        private INodeParameter<bool> useradius;
        private INodeParameter<bool> useprevious;

        #endregion

        private IErrorPanel errorPanel;
        private string basecode;
        public SplineSubMaterialNode(IErrorPanel errorPanel)
        {
            this.errorPanel = errorPanel;
        }


        private ISceneGraphNodeContainer Container { get; set; }
        private RenderContext RenderContext { get; set; }
        /// <summary>
        /// Set after the first Update of a frame and cleared by Context_OnBeginFrame, so several
        /// parents calling Update within one frame cause at most one dispatch.
        /// </summary>
        private bool updated = false;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            RenderContext = container.RenderContext;

            Container.BindInterface<ISplineGeometryObject>(this);

            Container.AddHandler<ISubShaderScriptObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);


            // Spline Count and Control Points both resize the generator buffers when they change;
            // Vertex Per Spline does not, and is instead copied into the generator on each Update.
            splinecount = Container.CreateParameter<int>("Spline Count", 1);
            splinecount.ValueChanged += new EventHandler(splinecount_ValueChanged);
            ctrlpts = Container.CreateParameter<int>("Control Points", 8);
            ctrlpts.ValueChanged += new EventHandler(splinecount_ValueChanged);
            vps = Container.CreateParameter<int>("Vertex Per Spline", 4);
            useradius = Container.CreateParameter<bool>("Use Radius", false);
            useradius.ValueChanged += new EventHandler(useradius_ValueChanged);
            useprevious = Container.CreateParameter<bool>("Use Previous",false);
            useprevious.ValueChanged+=new EventHandler(useradius_ValueChanged);
            // The generator is sized at once with the default values, 8 control points and 1
            // spline, so its buffers exist before any parameter changes.
            splines = new WriteableSplineGenerator(container.RenderDevice);
            splines.SetResolution(ctrlpts.Value, splinecount.Value, useradius.Value, useprevious.Value);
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
        /// Every sizing parameter change reapplies all four current values together, so the buffers
        /// always match the whole parameter set.
        /// </summary>
        void splinecount_ValueChanged(object sender, EventArgs e)
        {
            splines.SetResolution(ctrlpts.Value, splinecount.Value, useradius.Value, useprevious.Value);
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!updated)
            {

                splines.VertexCountPerSpline = vps.Value;

                if (instance != null && subshader != null)
                {

                    // Number of control points over all splines, which is also the thread count
                    // the dispatch must cover; checked makes an overflowing product throw instead
                    // of wrapping. For 8 control points and 100 splines this is 800.
                    int totalCount = checked(splines.ControlPointPerSpline * splines.SplineCount);

                    // Reciprocal of the segment count, so the shader can multiply rather than
                    // divide: 8 control points give 7 segments and 1/7.
                    float invController = splines.ControlPointPerSpline - 1;
                    invController = 1f / invController;

                    // Only the radius technique writes radii, so the radius buffer is bound only
                    // in that branch.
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
                    instance.SetBySemantic("MAXINDEX", totalCount);
                    instance.SetBySemantic("CONTROLPOINTSPERSPLINE", splines.ControlPointPerSpline);
                    instance.SetBySemantic("INVCONTROLPOINTSPERSPLINE", invController);
                    instance.SetBySemantic("SPLINECOUNT",splines.SplineCount);
                    instance.SetBySemantic("USEPREVIOUS",Splines.UsePrevious);
                    instance.SetBySemantic("FIRST", splines.FirstFrame);
                    // The previous position buffer is bound only when the generator keeps previous
                    // positions.
                    if (splines.UsePrevious)
                    {
                        instance.SetBySemantic("RWSPLINEPREVIOUSPOSITIONBUFFER", splines.PreviousPositionBuffer.UnorderedView);
                    }

                    // Rounds up to whole groups of 64 threads: 800 points give (800 + 63) / 64 =
                    // 13 groups, or 832 threads, while MAXINDEX carries the real total of 800.
                    int count = (checked(totalCount + 63) / 64);                    

                    // Order matters here: the script values and the pass must be applied before
                    // Dispatch, and the generator is marked only after the work has been issued.
                    subshader.Apply(instance);
                    instance.ApplyPass(RenderContext, 0);
                    RenderContext.Context.Dispatch(count, 1, 1);
                    RenderContext.CleanUpCS();
                    splines.Mark();
                }
            }
            // Set even when nothing was dispatched, so a missing script or effect is not retried
            // until the next frame.
            updated = true;
        }

        #region - Impementation -

        void subshader_Changed(object sender, EventArgs e)
        {
            CompileShader();
        }


        /// <summary>
        /// Only sub-shader scripts are handled; connecting one subscribes to its Changed event,
        /// gives it the spline template and compiles at once.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                subshader = (ISubShaderScriptObject)instance;
                subshader.Changed += new EventHandler(subshader_Changed);
                subshader.SetTemplate("splinecs.fxh");
                CompileShader();
            }
        }

        /// <summary>
        /// Unsubscribes before dropping the reference, so later script changes no longer recompile
        /// for this node.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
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
        private WriteableSplineGenerator splines;
        public ISplineGenerator Splines
        {
            get { return splines; }
        }
        #endregion

        /// <summary>
        /// Unhooks the frame event, then releases the instance, the effect and, if it is
        /// disposable, the generator.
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
            IDisposable disposableSplines = ((object)splines) as IDisposable;
            if (disposableSplines != null)
            {
                disposableSplines.Dispose();
            }
        }

        /// <summary>
        /// Null while no effect has been compiled or loaded.
        /// </summary>
        public byte[] PersistObject
        {
            get
            {
                return (byte[])effect?.ByteCode;
            }
        }
        public void LoadObject(byte[] data)
        {
            effect = DX11Effect.LoadFromByteCode(data);
        }
        private DX11Effect effect;
        /// <summary>
        /// Outside Embedded mode, the host code is combined with the script and compiled on each
        /// call. In Embedded mode the effect from LoadObject is used as is, and without one no
        /// instance is made.
        /// </summary>
        private void CompileShader()
        {
            if (Container.Context.AppMode != AppMode.Embedded)
            {
                basecode = ShaderManager.Instance.GetShaderHostCode("splines.SplineCS");
                effect = DX11Effect.CompileFromString(basecode, subshader.Handler);
            }

            if (effect != null && effect.IsCompiled)
            {
                if (instance != null)
                {
                    instance.Dispose();
                    instance = null;
                }


                // The previous instance is disposed first, so each node holds at most one
                // instance; the script is then bound to the new one.
                instance = new EffectInstance(RenderContext.Device, effect);
                subshader.Bind(instance, "", false);
            }
        }
    }
}
