/*
 * Runs a compute pass once per frame that fills the rope buffers of a RopeBuilder. AssignContainer
 * registers a begin-frame reset, accepts a sub-shader script object through the sink, creates the
 * count and resolution parameters, and sizes the builder. When a sub-shader connects, its template
 * is set and an EffectInstance is compiled. From then on, Update binds the builder's from and to
 * buffers and the per-rope constants, dispatches the pass, and marks the builder. The updated flag
 * is cleared at the start of each frame, so Update does its work at most once per frame however
 * many parents call it.
 */
using SeldaVik.Runtime;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11.SceneGraph;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX;

using SeldaVik.Patches.DX11;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;


namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "RopeCS", SystemName = "flt.dx11.sg.spl.ropecs",Category="Ropes", SubCategory="")]
    public class RopeSubBuilderNode : ISceneGraphNodeInstance , IRopeGeometryObject
    {

        /// <summary>
        /// Connected sub-shader script object. It is null until one connects and again after it
        /// disconnects, and Update skips the dispatch while it is null.
        /// </summary>
        ISubShaderScriptObject subshader;     
        INodeParameter<int> ropecount;        
        INodeParameter<int> ctrlpts;       
        INodeParameter<int> vps;         

        /// <summary>
        /// Rebuilt by CompileShader. Update dispatches nothing while this is null.
        /// </summary>
        EffectInstance instance;
        RopeBuilder ropes;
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


        public void AssignContainer(ISceneGraphNodeContainer container)
        {          
            
            this.Container = container;

            // Lets Context_OnBeginFrame clear the updated flag at the start of each frame.
            this.Container.Context.OnBeginFrame += new EventHandler(Context_OnBeginFrame);
            this.RenderContext = container.RenderContext;
                        
            this.Container.BindInterface<IRopeGeometryObject>(this);
            // Lets the sink accept sub-shader script objects, which then arrive through
            // Sink_SubObjectConnected.
            this.Container.AddHandler<ISubShaderScriptObject>(false);
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
   
            this.ropecount = this.Container.CreateParameter<int>("Spline Count", 1);
            // The spline count and control point parameters share one resize handler. The vertex
            // count has no handler and is read in Update instead.
            this.ropecount.ValueChanged += new EventHandler(splinecount_ValueChanged);

            this.ctrlpts = this.Container.CreateParameter<int>("Control Points", 8);
            this.ctrlpts.ValueChanged += new EventHandler(splinecount_ValueChanged);
            
            this.vps = this.Container.CreateParameter<int>("Vertex Per Spline", 4);

            this.ropes = new RopeBuilder( container.RenderDevice);
            // The builder is sized at once with the defaults: 8 control points for 1 rope.
            this.ropes.SetResolution(this.ctrlpts.Value, this.ropecount.Value);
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
            // The control point count is passed first and the rope count second.
            this.ropes.SetResolution(this.ctrlpts.Value, this.ropecount.Value);
        }
        void Sink_SubObjectConnected(object instance)
        {
            if (instance is ISubShaderScriptObject)
            {
                this.subshader = instance as ISubShaderScriptObject;
                this.subshader.Changed += new EventHandler(subshader_Changed);
                // The template is set before the first compile, and CompileShader then reads this
                // sub-shader's Handler.
                this.subshader.SetTemplate("ropecs.fxh");
                this.CompileShader();
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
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
            // Second and later calls in the same frame return here.
            if (this.updated) return;
            // Copied on every frame because the vertex parameter has no change handler.
            this.ropes.VertexCountPerRope = this.vps.Value;

            if (this.instance != null && this.subshader != null)
            {                   
                // Total control points over all ropes. For example, 8 points times 1 rope gives 8.
                int count=this.ropes.ControlPointPerRope * this.ropes.RopeCount; 
                                       
                // Step between neighbouring control points along one rope. With 8 points, t = 1/7.
                // With a single point the float division gives infinity.
                float t = this.ropes.ControlPointPerRope - 1;
                t = 1f / t;

                this.instance.SetBySemantic("RWROPEFROMBUFFER", this.ropes.FromBuffer.UnorderedView);
                this.instance.SetBySemantic("RWROPETOBUFFER", this.ropes.ToBuffer.UnorderedView);
                this.instance.SetBySemantic("MAXINDEX", count);

                this.instance.SetBySemantic("CONTROLPOINTSPERROPE", this.ropes.ControlPointPerRope);
                this.instance.SetBySemantic("INVCONTROLPOINTSPERROPE", t);
                this.instance.SetBySemantic("ROPECOUNT", this.ropes.RopeCount);
                                              

                // Ceiling division by 64. For example, 8 points give (8+63)/64 = 1 group, and 130
                // points give 3.
                int dispatch = (count + 63) / 64;

                // The order here is: sub-shader values, then the pass, then the dispatch, then
                // compute cleanup.
                this.subshader.Apply(this.instance);
                this.instance.ApplyPass(this.RenderContext, 0);
                this.RenderContext.Context.Dispatch(dispatch, 1, 1);
                this.RenderContext.CleanUpCS();
                // Mark is only reached after a dispatch.
                this.ropes.Mark();
            }

            // Set even when nothing was dispatched, so a missing shader or sub-shader is not
            // retried until the next frame.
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
                // Byte code of whichever effect was last compiled or loaded.
                return this.effect.ByteCode;
            }
        }

        public void LoadObject(byte[] data)
        {
            // Only stores the effect. The instance is built later, when a sub-shader connects and
            // CompileShader runs.
            this.effect = DX11Effect.LoadFromByteCode(data);
        }
        #endregion pesistence

        #region Shader Compilation

        private void CompileShader()
        {
            // Outside embedded mode the host code is compiled with the sub-shader's handler. In
            // embedded mode the effect from LoadObject is used as it is.
            if (this.Container.Context.AppMode != AppMode.Embedded)
            {
                string srcCode = ShaderManager.Instance.GetShaderHostCode("splines.SplineCSOrigin");
                this.effect = DX11Effect.CompileFromString(srcCode, this.subshader.Handler);
            }

            if (this.effect.IsCompiled)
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

        /// <summary>
        /// Builder whose buffers Update fills.
        /// </summary>
        public RopeBuilder Ropes
        {
            get { return this.ropes; }
        }

        public void Dispose()
        {
            
        }
    }
}
