/*
 * Scene graph nodes for the DX11 renderer. Most of them take child render objects from a sink pin,
 * expose themselves on a source pin, and forward Update, AfterRender and Render to those children.
 * Render is wrapped in changes to SceneGraphSettings: a layer matrix is pushed, or the camera,
 * viewport or viewport index is replaced. Each change is undone after the children have drawn, so
 * it applies only to that subtree. The alpha task hands its children to the settings instead of
 * drawing them. The slice texture draws an upstream resource into one slice of its own texture
 * array. The look-at-rect camera builds an off-axis projection through a fixed rectangle.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using System;
using System.Text;

namespace SeldaVik.Nodes.DX11
{
    /// <summary>
    /// Pushes one layer matrix, read from the node's own Transformation properties, around the
    /// rendering of every connected child. Update and AfterRender are forwarded whatever the
    /// Enabled parameter says.
    /// </summary>
    [SceneGraphNode(Name = "TransformLayerInline", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.transformViewInline")]
    public class TransformLayerInlineNode : ISceneGraphNodeInstance, IRenderObject
    {
        /// <summary>
        /// RegisterProperties exposes its properties on the node, and Render reads its Transform
        /// again on every call, so edits apply on the next frame drawn.
        /// </summary>
        private Core.Graphics.Transformation transform = new Core.Graphics.Transformation();
        protected INodeParameter<bool> enabled;
        private INodeParameter<bool> order;

        /// <summary>
        /// Only the sink pin's connect and disconnect callbacks fill and empty this list. A List
        /// accepts the same object twice, and Remove drops only the first match.
        /// </summary>
        System.Collections.Generic.List<IRenderObject> children = new System.Collections.Generic.List<IRenderObject>();

        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", true);
            order = container.CreateParameter<bool>("Invert Order", false);
            container.RegisterProperties(transform);

            childrenpin = container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;

            parentpin = container.PinFactory.CreateRenderObjectSource();
            // The source pin hands this node itself downstream, so a parent node receives it as
            // one of its child render objects.
            parentpin.Value = this;
        }

        /// <summary>
        /// Expects the connected pin to be a RenderObjectSourcePin. Its Value is the upstream
        /// render object that becomes a child.
        /// </summary>
        private void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Add(sourcePin.Value);
        }
        private void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Remove(sourcePin.Value);
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Update is forwarded even when Enabled is false, so children keep updating while the
            // node is hidden.
            foreach (var c in children)
            {
                c.Update(this, settings);
            }
        }
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            // A disabled node returns before anything is pushed, so no matching pop is needed on
            // this path.
            if (enabled.Value == false) return;
            var matrix = transform.Transform;
            // The third argument carries the Invert Order parameter. This push is matched by the
            // pop after the loop, so the matrix applies only to this node's children.
            settings.PushLayerMatrix( matrix,false,order.Value);
            foreach (var c in children)
            {
                c.Render(this, settings);
            }
            settings.PopLayerMatrix();
        }
    }

    /// <summary>
    /// Has no matrix of its own. It renders all its children once per incoming transform: one pass
    /// for each connected transform object, then one pass for each matrix in each connected
    /// transform list.
    /// </summary>
    [SceneGraphNode(Name = "TransformLayer", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.transformLayer")]
    public class TransformViewNode : ISceneGraphNodeInstance, IRenderObject
    {
        protected INodeParameter<bool> enabled;
        private INodeParameter<bool> order;

        System.Collections.Generic.List<IRenderObject> children = new System.Collections.Generic.List<IRenderObject>();

        /// <summary>
        /// Two handlers collect single-matrix inputs and matrix-list inputs. Render reads both,
        /// single matrices first.
        /// </summary>
        private Core.DX11.MultipleGenericHandler<ITransformObject> transformHandlers;
        private Core.DX11.MultipleGenericHandler<ITransformListObject> transformLisHandlers;

        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", true);
            order = container.CreateParameter<bool>("Invert Order", false);
            transformHandlers= new Core.DX11.MultipleGenericHandler<ITransformObject>(container,null);
            transformLisHandlers = new Core.DX11.MultipleGenericHandler<ITransformListObject>(container, null);

            childrenpin = container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;

            parentpin = container.PinFactory.CreateRenderObjectSource();
            parentpin.Value = this;
        }

        private void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Add(sourcePin.Value);
        }
        private void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Remove(sourcePin.Value);
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.Update(this, settings);
            }
        }
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (enabled.Value == false) return;
            // Example: two transform objects and one list holding three matrices give five passes
            // over all children. If the only connection is a list that is null or empty, this
            // branch is still taken and the children are not rendered at all.
            if (transformHandlers.ChildCount>0 || transformLisHandlers.ChildCount>0)
            {
                foreach (var child in transformHandlers.Children)
                {
                    var matrix = child.Matrix;
                    settings.PushLayerMatrix(matrix, false, order.Value);
                    foreach (var c in children)
                    {
                        c.Render(this, settings);
                    }
                    settings.PopLayerMatrix();
                }
                foreach (var child in transformLisHandlers.Children)
                {
                    // A list whose Matrices is null is skipped, the same as an empty list.
                    if (child.Matrices != null)
                    {
                        foreach (var submatrix in child.Matrices)
                        {
                            // Each matrix gets its own push and pop, so matrices from one pass
                            // never stack onto the next.
                            settings.PushLayerMatrix(submatrix, false, order.Value);
                            foreach (var c in children)
                            {
                                c.Render(this, settings);
                            }
                            settings.PopLayerMatrix();
                        }
                    }
                    
                }
            }
            else
            {
                // With nothing connected to either handler, the children are drawn once and no
                // layer matrix is pushed.
                foreach (var c in children)
                {
                    c.Render(this, settings);
                }
            }
        }
    }

    /// <summary>
    /// Overrides the active camera, viewport and viewport index for its children and restores them
    /// afterwards. Camera and viewport change only when their inputs are connected; the index is
    /// set every time.
    /// </summary>
    [SceneGraphNode(Name = "Cameraviewport", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.cameraViewport")]
    public class CameraViewportNode : ISceneGraphNodeInstance, IRenderObject
    {
        private Core.DX11.GenericHandler<ICameraObject> cameraHandler;
        private Core.DX11.GenericHandler<IViewPortObject> viewPort;
        protected INodeParameter<bool> enabled;

        private INodeParameter<int> index;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", true);
            // Written into settings.ViewportIndex only while the children render.
            index = container.CreateParameter<int>("Viewport ID", 0);
            cameraHandler = new Core.DX11.GenericHandler<ICameraObject>(container, null);
            viewPort = new Core.DX11.GenericHandler<IViewPortObject>(container, null);


            childrenpin = container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;

            parentpin = container.PinFactory.CreateRenderObjectSource();
            parentpin.Value = this;
        }

        System.Collections.Generic.List<IRenderObject> children = new System.Collections.Generic.List<IRenderObject>();

        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;


        private void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Add(sourcePin.Value);
        }
        private void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Remove(sourcePin.Value);
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.Update(this, settings);
            }
        }
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (enabled.Value == false) return;

            // Captured before any override so it can be put back after the children, whether or
            // not a camera input is connected.
            var camera = settings.ActiveCamera;
            if (cameraHandler.HasInterface)
            {
                var c = cameraHandler.Interface.Camera;
                settings.SetActiveCamera(c);
            }
            if (viewPort.HasInterface)
            {
                // The viewport is pushed only when connected, and the pop at the end repeats the
                // same test so push and pop stay paired.
                settings.RenderContext.RenderTargetStack.PushViewport(viewPort.Interface.Viewport);
            }
            var oldView = settings.ViewportIndex;
            settings.ViewportIndex = index.Value;

            foreach (var c in children)
            {
                c.Render(this, settings);
            }
            
            // Restoring the index and camera after the loop keeps these overrides away from
            // siblings rendered after this node.
            settings.ViewportIndex = oldView;
            settings.SetActiveCamera(camera);

            if (viewPort.HasInterface)
            {
                settings.RenderContext.RenderTargetStack.PopViewport();
            }
        }
    }

    /// <summary>
    /// Renders its subtree with a copy of the active camera. Depending on the Space parameter, the
    /// copy's view, or both its view and projection, are replaced by identity.
    /// </summary>
    [SceneGraphNode(Name = "CameraSpace", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.cameraspace")]
    public class CameraSpaceNode : ISceneGraphNodeInstance, IRenderObject
    {
        private Core.DX11.RenderObjectHandler renderObjectHandler;

        private enum eSpace
        {
            Standard,
            InView,
            InProjection
        }

        private INodeParameter<eSpace> space;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // The handler receives this node. Update, AfterRender, the enable check and the
            // rendering of children are all delegated to it.
            this.renderObjectHandler = new Core.DX11.RenderObjectHandler(container, this);
            this.space = container.CreateParameter<eSpace>("Space", eSpace.Standard);
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            renderObjectHandler.Update(parent, settings);
        }
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            renderObjectHandler.AfterRender(parent, settings);
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (!renderObjectHandler.IsEnabled(settings)) return;
            var activeCamera = settings.ActiveCamera;
            // Only the clone is changed, never the camera object held by the settings, and the
            // original is set back after rendering.
            var clone = activeCamera.Clone();
           
            switch (space.Value)
            {
                // With an identity view, positions are used directly as view-space positions.
                // InProjection also drops the projection, so positions pass straight through as
                // clip-space positions. Standard leaves the clone as copied.
                case eSpace.InView:
                    clone.View = SharpDX.Matrix.Identity;
                    break;
                case eSpace.InProjection:
                    clone.View = SharpDX.Matrix.Identity;
                    clone.Projection = SharpDX.Matrix.Identity;
                    break;
            }

            settings.SetActiveCamera(clone);
            renderObjectHandler.Render(parent, settings);
            settings.SetActiveCamera(activeCamera);
        }
    }

    /// <summary>
    /// When enabled, it does not draw its children but passes each one to settings.AttachAlpha.
    /// Update and AfterRender still go straight to the children.
    /// </summary>
    [SceneGraphNode(Name = "AlphaTask", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.alphatask")]
    public class AlphaTaskNode : ISceneGraphNodeInstance, IRenderObject
    {
        protected INodeParameter<bool> enabled;
        private INodeParameter<int> index;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            enabled = container.CreateParameter<bool>("Enabled", true);
            childrenpin = container.PinFactory.CreateRenderObjectSink();
            childrenpin.OnConnect += OnConnect;
            childrenpin.OnDisconnect += OnDisconnect;

            parentpin = container.PinFactory.CreateRenderObjectSource();
            parentpin.Value = this;
        }

        System.Collections.Generic.List<IRenderObject> children = new System.Collections.Generic.List<IRenderObject>();

        RenderObjectSinkPin childrenpin;
        RenderObjectSourcePin parentpin;


        private void OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Add(sourcePin.Value);
        }
        private void OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            var sourcePin = (other as RenderObjectSourcePin);
            children.Remove(sourcePin.Value);
        }

        public void Dispose()
        {

        }
        private IRenderObject RenderObject()
        {
            if (children.Count == 0) return null;
            return (children[Core.Maths.MathUtils.InfiniteModIndexer(index.Value, children.Count)]);
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            for (int i = 0; i < children.Count; i++ )
            {
                children[i].Update(this, settings);
            }
        }
        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            foreach (var c in children)
            {
                c.AfterRender(this, settings);
            }
        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {
            if (enabled.Value == false) return;
            // Every connected child is attached, in list order, on each Render call.
            for (int i = 0; i < children.Count; i++)
            {
                settings.AttachAlpha(children[i]);
            }
        }
    }

    /// <summary>
    /// Holds only a RenderObjectHandler, created without a node reference, and disposes it with the
    /// node. It does not implement IRenderObject itself.
    /// </summary>
    [SceneGraphNode(Name = "Group", Category = "RenderObjects", SubCategory = "", SystemName = "flt.dx11.sg.splitter")]
    public class GroupNode : ISceneGraphNodeInstance
    {
        private Core.DX11.RenderObjectHandler renderObjectHandler;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.renderObjectHandler = new Core.DX11.RenderObjectHandler(container);
        }

        public void Dispose()
        {
            renderObjectHandler.Dispose();
        }
    }

    /// <summary>
    /// Keeps a render texture array sized by Width, Height and Slice Count. On each Update it draws
    /// the connected resource into the slice chosen by Slice, and it exposes the whole array as
    /// this node's resource.
    /// </summary>
    [SceneGraphNode(Name = "SliceTexture", Category = "Resources", SystemName = "flt.dx11.sg.res.slicetexture")]
    public class SliceTexture : ISceneGraphNodeInstance, IResourceObject
    {
        private ISceneGraphNodeContainer container;
        private INodeParameter<int> width;
        private INodeParameter<int> height;

        private INodeParameter<int> slicecount;
        private INodeParameter<int> slice;

        private FeralTic.DX11.Resources.DX11RenderTextureArray textureArray;
        /// <summary>
        /// Starts true so the first Process creates the array. Rebuild sets it again whenever a
        /// size parameter changes.
        /// </summary>
        private bool invalidate = true;

        private Core.DX11.GenericHandler<IResourceObject> handler;

        /// <summary>
        /// Null until the first Update has run, and again after Dispose.
        /// </summary>
        public FeralTic.DX11.IDxShaderResource Resource => this.textureArray; 

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            this.Process();
        }

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IResourceObject>(this);
            width = this.container.CreateParameter<int>("Width", 1024);
            height = this.container.CreateParameter<int>("Height", 768);

            this.slicecount = this.container.CreateParameter<int>("Slice Count", 32);
            this.slice = this.container.CreateParameter<int>("Slice", 0);
            // Size changes only mark the array as stale; it is recreated on the next Update, not
            // inside the event. Slice has no handler because changing it only picks another target
            // slice.
            this.width.ValueChanged += (s, e) => this.Rebuild();
            this.height.ValueChanged += (s, e) => this.Rebuild();
            this.slicecount.ValueChanged += (s, e) => this.Rebuild();

            
            
            handler = new Core.DX11.GenericHandler<IResourceObject>(container, null);
        }

        private void Process()
        {
            if (this.invalidate)
            {
                // The old array is disposed before the replacement is created, so two arrays never
                // exist at once.
                if (this.textureArray != null)
                {
                    this.textureArray.Dispose();
                    this.textureArray = null;
                }
                if (this.textureArray == null)
                {
                    // With the defaults this gives a 1024 by 768 array of 32 slices.
                    this.textureArray = new FeralTic.DX11.Resources.DX11RenderTextureArray(container.RenderDevice, this.width.Value, this.height.Value, this.slicecount.Value, SharpDX.DXGI.Format.R8G8B8A8_UNorm, true);
                }
                this.invalidate = false;
            }
            

            //Update handle enable.
            if (handler.HasInterface)
            {
                // The upstream resource object is updated first, before its Resource is read and
                // drawn below.
                handler.Interface.Update(null, null);
            }

            if (handler.HasInterface && handler.Interface.Resource != null)
            {

                var rc = container.RenderContext;


                // Slice and the array's element count go through InfiniteModIndexer, which picks
                // the index into Slices.
                var i = Core.Maths.MathUtils.InfiniteModIndexer(slice.Value, textureArray.ElementCount);


                // Only the chosen slice is bound as a target. The Pop below returns the stack to
                // what it held before this draw.
                rc.RenderTargetStack.Push(new FeralTic.DX11.IDxRenderTarget[] { textureArray.Slices[i] });

                // Binds the upstream shader view for a full-screen triangle pass, which Draw(3, 0)
                // issues as three vertices.
                container.RenderDevice.Primitives.ApplyFullTri(rc,handler.Interface.Resource.ShaderView);
                rc.Context.Draw(3, 0);


                rc.RenderTargetStack.Pop();
            }
        }

        private void Rebuild()
        {
            this.invalidate = true;
        }


        public void Dispose()
        {
            if (this.textureArray != null)
            {
                this.textureArray.Dispose();
                this.textureArray = null;
            }
        }
    }

    namespace SceneGraph
    {
        /// <summary>
        /// Builds an off-axis camera that looks from the View Position eye point through a unit
        /// rectangle spanning -0.5 to 0.5 on X and Y in the connected transform's space. Each
        /// resulting matrix is also written to a multiline debug parameter.
        /// </summary>
        [SceneGraphNode(Name = "LookAtRect", Category = "Camera", SubCategory = "", SystemName = "flt.dx11.sg.lookatRectNode")]
        public class CameraLookatRectNode : AbstractCameraNode
        {
            

            private INodeParameter<Vector3> viewPosition;

            private INodeParameter<float> near;
            private INodeParameter<float> far;

            private INodeParameter<string> debugTr;
            private INodeParameter<string> debugView;
            private INodeParameter<string> debugProj;

            private Core.DX11.GenericHandler<ITransformObject> transformHandler;

            protected override void Initialized()
            {
                this.transformHandler = new Core.DX11.GenericHandler<ITransformObject>(this.Container, null);
                this.viewPosition = this.Container.CreateParameter<Vector3>("View Position", Vector3.Zero);
                // Camera uses this value as an offset from the eye's local Z, not as a plain
                // distance.
                this.near = this.Container.CreateParameter<float>("Near Plane", -5f);
                this.far = this.Container.CreateParameter<float>("Far Plane", 100f);


                this.debugView = this.Container.CreateParameter<string>("Debug View", "").SetStringType(SeldaVik.Runtime.StringType.Multiline);
                this.debugTr = this.Container.CreateParameter<string>("Debug Transform", "").SetStringType(SeldaVik.Runtime.StringType.Multiline);
                this.debugProj = this.Container.CreateParameter<string>("Debug Proj", "").SetStringType(SeldaVik.Runtime.StringType.Multiline);


               
            }

            protected override void SetCamera()
            {
                
            }

            /// <summary>
            /// Formats the 16 elements in index order, each followed by three spaces, with a line
            /// break after every fourth.
            /// </summary>
            private string ToString(SharpDX.Matrix m)
            {
                StringBuilder f = new StringBuilder();

                for (int i = 0; i < 16;i++)
                {
                    f.Append(m[i].ToString());
                    f.Append("   ");
                    if (i % 4 == 3)
                    {
                        f.AppendLine("");
                    }
                }
                return f.ToString();

            }

            public override SeldaVik.DX11.CameraSettings Camera
            {
                get
                {
                    // A zero near plane is replaced, and the replacement is written back to the
                    // parameter itself, so it persists.
                    if (this.near.Value == 0)
                    {
                        this.near.Value = -0.1f;
                    }


                    // Without a connected transform, the rectangle lies in world space around the
                    // origin.
                    var trans = SharpDX.Matrix.Identity;
                    if (this.transformHandler.HasInterface)
                    {
                        trans = this.transformHandler.Interface.Matrix;
                    }

                    // The view keeps the transform's rotation and scale but moves its origin to
                    // View Position. Inverting it gives the world-to-eye matrix.
                    SharpDX.Matrix view = trans;
                    view.TranslationVector = this.viewPosition.Value;
                    view.Invert();

                    // Mapping the eye through the inverse transform gives its position in the
                    // rectangle's local space.
                    SharpDX.Matrix matinvert = SharpDX.Matrix.Invert(trans);

                    // get Position in view transform
                    Vector3 pos = Vector3.TransformCoordinate(this.viewPosition.Value, matinvert);
                    // Near distance along local Z. Example: near -5 with the eye at local Z -10
                    // gives 5, and far 100 gives a far distance of 110.
                    float frustDepth = this.near.Value - pos.Z;

                    // Subtracting the eye's X and Y from the ±0.5 edges keeps the frustum passing
                    // through the fixed rectangle as the eye moves sideways. An eye at local X 0.2
                    // gives left -0.7 and right 0.3.
                    SharpDX.Matrix perspective = SharpDX.Matrix.PerspectiveOffCenterLH(-0.5f - pos.X, 0.5f - pos.X, -0.5f - pos.Y, 0.5f - pos.Y, frustDepth, this.far.Value - pos.Z);

                    float viewDistance = -pos.Z;
                    float scale = frustDepth;
                    // For a width of 1, PerspectiveOffCenterLH sets M11 to twice the near
                    // distance, and multiplying by that distance makes it 2·d². For d = 5, 10
                    // becomes 50. The off-center terms M31 and M32 are left as computed.
                    perspective.M11 *= scale;
                    perspective.M22 *= scale;

                    var camera = new SeldaVik.DX11.CameraSettings
                    {
                        Near = this.near.Value,
                        Far = this.far.Value,
                        View = view,
                        Projection = perspective
                    };

                    // The debug strings are rewritten on every read of Camera.
                    this.debugTr.Value = ToString(trans);
                    this.debugView.Value = ToString(view);
                    this.debugProj.Value = ToString(perspective);

                    return camera;
                }
            }
        }
    }
}
