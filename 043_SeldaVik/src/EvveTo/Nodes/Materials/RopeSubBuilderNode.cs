/*
 * Runs a user-supplied compute script that fills a rope builder's buffers, and exposes the builder
 * through IRopeGeometryObject. AssignContainer wires the frame, sink and parameter events and
 * sizes the builder from the Control Points and Spline Count parameters. Connecting a sub-shader
 * script sets its template and compiles an effect; each later change to the script recompiles and
 * replaces the effect instance. Update dispatches the compute pass at most once per frame, guarded
 * by a flag that the begin-frame event clears. Dispose detaches the events and releases the
 * instance, effect and builder.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using FeralTic.DX11; 
using FeralTic.DX11.Resources;
using SeldaVik.Runtime;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "RopesBuilder", Category = "Ropes", SubCategory = "ComputeScript", SystemName = "flt.dx11.sg.spl.ropecs")]
    public class RopeSubBuilderNode : ISceneGraphNodeInstance, IRopeGeometryObject
    {
        private ISubShaderScriptObject subshader;
        private FeralTic.DX11.DX11Effect effect;
        private SeldaVik.API.INodeParameter<int> ropecount;
        private SeldaVik.API.INodeParameter<int> ctrlpts;
        private SeldaVik.API.INodeParameter<int> vps;
        private EffectInstance instance;
        private RopeBuilder ropes;
        /// <summary>
        /// Set by Update and cleared at the start of each frame, so several parents calling Update
        /// in one frame cause only one dispatch.
        /// </summary>
        private bool updated;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            ((SeldaVik.API.INodeContainer)this.Container).Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.RenderContext = container.RenderContext;
            this.Container.BindInterface<IRopeGeometryObject>(this);
            this.Container.AddHandler<ISubShaderScriptObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.ropecount = ((SeldaVik.API.INodeContainer)this.Container).CreateParameter<int>("Spline Count", 1);
            this.ropecount.ValueChanged += new EventHandler(this.splinecount_ValueChanged);
            this.ctrlpts = ((SeldaVik.API.INodeContainer)this.Container).CreateParameter<int>("Control Points", 8);
            this.ctrlpts.ValueChanged += new EventHandler(this.splinecount_ValueChanged);
            // Not watched for changes; Update copies its value into the builder on each frame's
            // first call.
            this.vps = ((SeldaVik.API.INodeContainer)this.Container).CreateParameter<int>("Vertex Per Spline", 4);

            ropes = new RopeBuilder(container.RenderDevice);
            // Sizes the builder with the defaults, 8 control points and 1 rope, before any
            // parameter changes.
            ropes.SetResolution(this.ctrlpts.Value, this.ropecount.Value);
        }

        private SeldaVik.API.DX11.ISceneGraphNodeContainer Container { get; set; }

        private FeralTic.DX11.RenderContext RenderContext { get; set; }

        private void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        private void useradius_ValueChanged(object sender, EventArgs e)
        {
            this.splinecount_ValueChanged(sender, e);
        }

        /// <summary>
        /// Shared by both count parameters; resizes with the current control points per rope and
        /// rope count.
        /// </summary>
        private void splinecount_ValueChanged(object sender, EventArgs e)
        {
            ropes.SetResolution(this.ctrlpts.Value, this.ropecount.Value);
        }

        public void Update(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (!this.updated)
            {
                this.ropes.VertexCountPerRope = this.vps.Value;

                // Without a compiled instance or a connected script nothing is dispatched, yet
                // updated still becomes true for the frame.
                if (this.instance != null && this.subshader != null)
                {
                    // Total control point count, for example 8 per rope times 100 ropes gives 800.
                    int MaxIndex = this.ropes.ControlPointPerRope * this.ropes.RopeCount;
                    // Reciprocal of the segment count: 8 points give 1/7, about 0.1429. With one
                    // point per rope the divisor is 0 and float division gives infinity.
                    float invControlPointPerSpline = (float)(this.ropes.ControlPointPerRope - 1);
                    invControlPointPerSpline = 1.0f / invControlPointPerSpline;

                    this.instance.SetBySemantic("RWROPEFROMBUFFER", this.ropes.FromBuffer.UnorderedView);
                    this.instance.SetBySemantic("RWROPETOBUFFER", this.ropes.ToBuffer.UnorderedView);
                    this.instance.SetBySemantic("MAXINDEX", MaxIndex);
                    this.instance.SetBySemantic("CONTROLPOINTSPERROPE", this.ropes.ControlPointPerRope);
                    this.instance.SetBySemantic("INVCONTROLPOINTSPERROPE", invControlPointPerSpline);
                    this.instance.SetBySemantic("ROPECOUNT", this.ropes.RopeCount);

                    // Rounds up to whole groups of 64: 800 indices give (800 + 63) / 64 = 13
                    // groups, or 832 threads.
                    int dx = (MaxIndex + 63) / 64;
                    // Script parameters are applied to the instance before the pass and dispatch.
                    this.subshader.Apply(this.instance);
                    this.instance.ApplyPass(this.RenderContext, 0);
                    this.RenderContext.Context.Dispatch(dx, 1, 1);
                    this.RenderContext.CleanUpCS();
                    this.ropes.Mark();
                }
            }

            this.updated = true;
        }

        private void subshader_Changed(object sender, EventArgs e)
        {
            this.CompileShader();
        }


        /// <summary>
        /// Effect byte code to persist; LoadObject restores an effect from the same bytes.
        /// </summary>
        public byte[] PersistObject
        {
            get { return this.effect.ByteCode; }
        }

        public void LoadObject(byte[] data)
        {
            this.effect = DX11Effect.LoadFromByteCode(data);
        }

        /// <summary>
        /// Outside Editing mode the effect is compiled from the host code plus the script handler.
        /// In Editing mode the effect already held, such as one set by LoadObject, is checked
        /// instead. On success the old instance is disposed before a new one is created and bound
        /// to the script.
        /// </summary>
        private void CompileShader()
        {
            if (((SeldaVik.API.INodeContainer)this.Container).Context.AppMode != SeldaVik.Runtime.AppMode.Editing)
            {
                string compCode = SeldaVik.DX11.EffectManager.Instance.GetHostCode ("splines.SplineCSOrigin");
                this.effect = DX11Effect.CompileFromString(compCode, this.subshader.Handler);
            }
            if (this.effect.IsCompiled)
            {
                if (this.instance != null)
                {
                    this.instance.Dispose();
                    this.instance = null;
                }

                this.instance = new EffectInstance(this.RenderContext.Device, this.effect);
                subshader.Bind(this.instance, "", false);
            }
        }


        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                this.subshader = (ISubShaderScriptObject)instance;
                this.subshader.Changed += new EventHandler(this.subshader_Changed);
                // The template is set before compiling so the compile uses it.
                this.subshader.SetTemplate("ropecs.fxh");
                this.CompileShader();
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                if (this.subshader != null)
                {
                    // Removing with a new delegate works because delegates compare equal by target
                    // and method.
                    this.subshader.Changed -= new EventHandler(this.subshader_Changed);
                }
                this.subshader = null;
            }
        }

        #region IRopeGeometryObject Members


        public RopeBuilder Ropes
        {
            get { return this.ropes; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            if (this.Container != null)
            {
                ((SeldaVik.API.INodeContainer)this.Container).Context.OnBeginFrame -= new EventHandler(Context_OnBeginFrame);
                this.Container.Sink.SubObjectConnected -= new SubObjectConnectionDelegate(Sink_SubObjectConnected);
                this.Container.Sink.SubObjectDisconnected -= new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            }
            if (this.subshader != null)
            {
                this.subshader.Changed -= new EventHandler(this.subshader_Changed);
            }
            if (this.instance != null)
            {
                this.instance.Dispose();
                this.instance = null;
            }
            // Effect and builder go through DisposeObject, which skips values that are null or not
            // disposable.
            DisposeObject(this.effect);
            this.effect = null;
            DisposeObject(this.ropes);
        }

        private static void DisposeObject(object obj)
        {
            // The as cast yields null for both null input and non-disposable objects, so either is
            // ignored.
            IDisposable disposable = obj as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        #endregion
    }
}
