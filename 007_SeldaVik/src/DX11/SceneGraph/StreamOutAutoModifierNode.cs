/*
 * Modifies a parent's geometry by streaming a shader pass's output into a pooled vertex buffer,
 * then hands the parent on to any chained modifier. AssignContainer must run first: it wires up
 * the container, the end-of-frame hook, the "Max Elements" parameter and the shader instance. Each
 * Modify locks a fresh stream-out buffer and draws the subclass's PrepareClone result into it. It
 * then points the parent's Geometry at a vertex geometry wrapping that buffer. The locked buffer
 * is unlocked on the next Modify or at frame end, and changing Max Elements makes the wrapper
 * geometry be rebuilt.
 */
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Renderer;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using System;
using SeldaVik.API;
namespace SeldaVik.DX11.SceneGraph
{
    using Interfaces;
    using SharpDX.DXGI;
    /// <summary>
    /// Defines the <see cref="StreamOutAutoModifierNode" />
    /// </summary>
    public abstract class StreamOutAutoModifierNode : ISceneGraphNodeInstance, IModifierObject
    {

        /// <summary>
        /// Defines the submodifier
        /// </summary>
        protected IModifierObject submodifier;

        /// <summary>
        /// Defines the layout
        /// </summary>
        protected InputLayout layout;

        /// <summary>
        /// Defines the pcount
        /// </summary>
        private INodeParameter<int> pcount;

        /// <summary>
        /// Defines the resultgeom
        /// </summary>
        protected IDxGeometry resultgeom;

        /// <summary>
        /// Defines the v
        /// </summary>
        protected  DX11VertexBuffer v;


        /// <summary>
        /// Gets the ShaderName
        /// </summary>
        protected abstract string ShaderName { get; }

        /// <summary>
        /// Defines the vbo
        /// </summary>
        protected SharpDX.Direct3D11.Buffer vbo;

        /// <summary>
        /// Defines the renderContext
        /// </summary>
        private RenderContext renderContext;

        /// <summary>
        /// Gets the RenderContext
        /// </summary>
        protected RenderContext RenderContext
        {
            get { return renderContext; }
            private set { renderContext = value; }
        }

        /// <summary>
        /// Defines the renderDevice
        /// </summary>
        private RenderDevice renderDevice;

        /// <summary>
        /// Gets the RenderDevice
        /// </summary>
        protected RenderDevice RenderDevice
        {
            get { return renderDevice; }
            private set { renderDevice = value; }
        }

        /// <summary>
        /// Defines the container
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Gets the Container
        /// </summary>
        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value; }
        }

        /// <summary>
        /// Defines the shaderInstance
        /// </summary>
        private EffectInstance shaderInstance;

        /// <summary>
        /// The GetShader
        /// </summary>
        /// <param name="name">The name<see cref="string"/></param>
        /// <returns>The <see cref="EffectInstance"/></returns>
        private EffectInstance GetShader(String name)
        {
            // The effect name is the prefix plus ShaderName, so a ShaderName of "Foo" looks up
            // "modifiers.streamout.Foo".
            var effect = ShaderManager.Instance.GetShader("modifiers.streamout." + name);
            return new EffectInstance(RenderContext.Device, effect);
        }

        /// <summary>
        /// Gets the ShaderInstance
        /// </summary>
        protected EffectInstance ShaderInstance
        {
            get { return shaderInstance; }
            private set { shaderInstance = value; }
        }

        /// <summary>
        /// Called only when PrepareClone returned a geometry, just before shader stages are cleared
        /// and pass 0 is applied.
        /// </summary>
        protected abstract void Prepare();
        /// <summary>
        /// Receives the parent's current geometry; returning null skips the stream-out pass and
        /// leaves the parent's geometry untouched, though the submodifier still runs.
        /// </summary>
        protected abstract IDxGeometry PrepareClone(IDxGeometry parent);

        /// <summary>
        /// Gets the Instance
        /// </summary>
        protected virtual EffectInstance Instance
        {
            // Pass 0 of this instance supplies both the input signature for layout validation and
            // the pass applied for the draw.
            get
            {
                return ShaderInstance;
            }
        }

        /// <summary>
        /// The Initialized
        /// </summary>
        protected virtual void Initialized()
        {
        }

        /// <summary>
        /// Starts true so the first Modify goes through the reset path; set again whenever Max
        /// Elements changes.
        /// </summary>
        private bool invalidate = true;
        /// <summary>
        /// The AssignContainer
        /// </summary>
        /// <param name="container">The container<see cref="ISceneGraphNodeContainer"/></param>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            Container = container;
            Container.BindInterface<IModifierObject>(this);
            // Releases the buffer locked during the frame back to the resource pool.
            Container.Context.OnEndFrame += Context_OnEndFrame;
            RenderContext = container.RenderContext;
            RenderDevice = container.RenderDevice;
            // Children of this modifier are themselves modifiers; the sink handlers below keep the
            // connected one in submodifier.
            Container.AddHandler<IModifierObject>(true);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // Defaults to 20000 and is limited to at least 1; it sizes both the geometry's vertex
            // count and the locked buffer.
            pcount = Container.CreateParameter<int>("Max Elements", 20000).SetLimit(1, int.MaxValue);
            pcount.ValueChanged += pcount_ValueChanged;
            ShaderInstance = GetShader(ShaderName);
            Initialized();
        }

        /// <summary>
        /// Nulling v after unlocking keeps the next Modify from unlocking the same buffer again.
        /// </summary>
        private void Context_OnEndFrame(object sender, EventArgs e)
        {
            if (v != null)
            {
                RenderDevice.ResourcePool.Unlock(v);
            }
            v = null;
        }

        private void pcount_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }

        /// <summary>
        /// The Sink_SubObjectDisconnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any disconnection clears the chained modifier, whatever the disconnected object is.
            submodifier = null;
        }

        /// <summary>
        /// The Sink_SubObjectConnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectConnected(object instance)
        {
            submodifier = (IModifierObject)instance;
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// The Modify
        /// </summary>
        /// <param name="parent">The parent<see cref="IGeometryObject"/></param>
        /// <param name="parentmodifier">The parentmodifier<see cref="IModifierObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>

        public void Modify(IGeometryObject parent, IModifierObject parentmodifier, SceneGraphSettings settings)
        {
            IDxGeometry target = null;
            // Releases a buffer still held from an earlier Modify in the same frame before a new
            // one is locked below.
            if (v != null)
            {
                RenderDevice.ResourcePool.Unlock(v);

            }
            // Dropping resultgeom forces the block below to build a new geometry sized by the
            // current Max Elements.
            if (invalidate)
            {
                if (vbo != null)
                {
                    vbo = null;
                }
                resultgeom = null;
                invalidate = false;
            }
            if (resultgeom == null)
            {
                // With Max Elements at 20000, this geometry reports 20000 triangle-list vertices
                // of the Pos3Norm3 layout, matching the 20000-vertex buffer locked below.
                resultgeom = new DX11VertexGeometry(RenderContext.Device)
                {
                    VerticesCount = pcount.Value,
                    Topology = PrimitiveTopology.TriangleList,
                    InputLayout = Pos3Norm3Vertex.Layout,
                    VertexSize = Pos3Norm3Vertex.VertexSize
                };
                ((DX11VertexGeometry)resultgeom).AssignDrawer(new DX11VertexAutoDrawer());
            }
            var w = (DX11VertexGeometry)resultgeom;

            // A buffer is locked on every call and rebound to the cached geometry, so the geometry
            // object survives while its buffer changes per call.
            v = RenderDevice.ResourcePool.LockVertexBuffer(pcount.Value, Pos3Norm3Vertex.VertexSize, eVertexBufferWriteMode.StreamOut).Element;

           
            vbo = v.Buffer;
            w.VertexBuffer = vbo;


            target = PrepareClone(parent.Geometry);

            if (target != null)
            {
                Prepare();
                // Clears stage state left over from earlier rendering before the stream-out pass
                // binds its own.
                RenderContext.ClearShaderStages();
                RenderContext.Context.StreamOutput.SetTarget(vbo, 0);
                // The layout is passed by ref so it can be reused across calls against the pass
                // signature.
                parent.Geometry.ValidateLayout(Instance.GetPass(0).Description.Signature, ref layout);
                target.Bind(RenderContext, layout);
                Instance.ApplyPass(RenderContext, 0);
                target.Draw(RenderContext);
                // Unbinds the stream-out target so the filled buffer can later be bound as vertex
                // input.
                RenderContext.Context.StreamOutput.SetTargets(null);
                // The geometry node resets Geometry to its InitialGeometry before each Modify, so
                // this swap lasts only for the current update.
                parent.Geometry = resultgeom;
                if (submodifier != null)
                {
                    // The submodifier sees the same parent, now holding the streamed result, with
                    // this node as its parent modifier.
                    submodifier.Modify(parent, this, settings);
                }
            }
            else
            {
                // Without a clone the chain still runs, on the parent's unmodified geometry.
                if (submodifier != null)
                {
                    submodifier.Modify(parent, this, settings);
                }
            }
        }
    }
}
