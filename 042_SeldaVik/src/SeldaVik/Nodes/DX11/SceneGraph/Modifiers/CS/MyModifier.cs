/*
 * Declares five compute modifier nodes for the scene graph. Each one picks a shader host by name
 * and sets a few flags for its base class. TriEdge, Tetra and Decimate work per primitive
 * (PerVertex is false). After the shader pass, they refresh the geometry's dispatchers from the
 * render context and then swap its index buffers. DisplaceOld and Displace work per vertex and
 * bind the position and normal buffers as unordered views, so the shader writes those buffers in
 * place. Displace also takes an optional connected vertex fetcher: the fetcher's macro goes into
 * the compiled shader, and the fetcher pre-processes and dispatches the geometry.
 */
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    /// <summary>
    /// Has no parameters of its own, so Initialized and PrepareShader stay empty; only the flags
    /// below and the TriEdge shader host configure the node.
    /// </summary>
    [SceneGraphNode(
        Name = "TriEdge",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName="flt.dx11.sg.csmod.triedge")]
    public class TriEdgeCSModifierNode:AbstractComputeLibraryModifierNode
    {
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "TriEdge"; }
        }

        protected override bool AllowDirection
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowOperator
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowPredicate
        {
            get
            {
                return true;
            }
        }



        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            
        }

        /// <summary>
        /// After the pass, the geometry's dispatchers are rebuilt for RenderContext before its
        /// index buffers are swapped; Tetra and Decimate end their passes in the same order.
        /// </summary>
        protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        /// <summary>
        /// False makes this a per-primitive modifier, unlike the two displace nodes further down,
        /// which return true.
        /// </summary>
        protected override bool PerVertex
        {
            get { return false; }
        }
    }


    /// <summary>
    /// Same shape as TriEdge; only the Tetra shader host differs.
    /// </summary>
    [SceneGraphNode(
        Name = "Tetra",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csmod.tetra")]
    public class TetraCSModifierNode : AbstractComputeLibraryModifierNode
    {
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "Tetra"; }
        }

        protected override bool AllowDirection
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowOperator
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowPredicate
        {
            get
            {
                return true;
            }
        }



        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            
        }

        protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        protected override bool PerVertex
        {
            get { return false; }
        }

    }


    /// <summary>
    /// Adds two user parameters. Unlike TriEdge and Tetra, it disallows direction and does not
    /// override AllowPredicate.
    /// </summary>
    [SceneGraphNode(
        Name = "Decimate",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csmod.decimate")]
    public class DecimateCSModifierNode : AbstractComputeLibraryModifierNode
    {
        /// <summary>
        /// Created in Initialized and read on every PrepareShader call; threshold starts at 0.1 and
        /// lower starts at false.
        /// </summary>
        INodeParameter<float> threshold;
        INodeParameter<bool> lower;

        protected override void Initialized()
        {
            this.threshold = this.Container.CreateParameter<float>("Threshold", 0.1f);
            this.lower= this.Container.CreateParameter<bool>("Lower", false);
        }

        protected override string ShaderHostName
        {
            get { return "Decimate"; }
        }

        protected override bool AllowDirection
        {
            get
            {
                return false;
            }
        }

        protected override bool AllowOperator
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Copies the current parameter values into the shader on every pass, so edits take effect
        /// on the next modify without a recompile; DTHRESHOLD gets the float and DLOWER the bool.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            this.ShaderInstance.SetBySemantic("DTHRESHOLD", this.threshold.Value);
            this.ShaderInstance.SetBySemantic("DLOWER", this.lower.Value);
        }

        protected override void OnAfterModify(SeldaVik.DX11.SceneGraph.IComputeGeometryObject parent)
        {
            parent.Geometry.UpdateDispatchers(RenderContext);
            parent.Geometry.SwapIndexBuffers();
        }

        protected override bool PerVertex
        {
            get { return false; }
        }

    }

    /// <summary>
    /// Per-vertex displace built on AbstractComputeModifierNode rather than the library base; it
    /// binds the vertex count buffer itself instead of going through a fetcher.
    /// </summary>
    [SceneGraphNode(
        Name = "DisplaceOld",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csmod.displace")]
    public class DisplaceVetexCSModifierNode : AbstractComputeModifierNode
    {
        protected override void Initialized()
        {
        }

        protected override string ShaderHostName
        {
            get { return "DisplaceVertex"; }
        }

        protected override bool AllowDirection
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowOperator
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// The SharpDX single-value Vector3 constructor fills all three components, so
        /// EXTRUDESTRENGTH is (1, 1, 1). The vertex count is bound as a shader view for reading,
        /// while positions and normals are bound as unordered views so the shader can write them.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            this.ShaderInstance.SetBySemantic("EXTRUDESTRENGTH", new Vector3(1.0f));
            this.ShaderInstance.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Geometry.Vertices.VertexCountBuffer.ShaderView);
            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", geometry.Geometry.Vertices.PositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWNORMALSBUFFER", geometry.Geometry.Vertices.NormalsBuffer.UnorderedView);
        }

        protected override bool PerVertex
        {
            get { return true; }
        }

    }

    /// <summary>
    /// Per-vertex displace that reads vertices through a fetcher. A connected IComputeVertexFetcher
    /// replaces the default one, and disconnecting it restores the default. Either change
    /// recompiles, because the fetcher's macro is part of the compile.
    /// </summary>
    [SceneGraphNode(
        Name = "Displace",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName = "flt.dx11.sg.csmod.displacelib")]
    public class DisplaceVetexLibModifierNode : AbstractComputeLibraryModifierNode
    {
        SeldaVik.DX11.SceneGraph.IComputeVertexFetcher fetcher;

        protected override void Initialized()
        {
            // Set before the handler and the events are wired, so AdditionalMacros has a fetcher
            // to read once Initialized has run.
            this.fetcher = new DefaultVertexFetcher();

            Container.AddHandler<SeldaVik.DX11.SceneGraph.IComputeVertexFetcher>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        /// <summary>
        /// A leaving fetcher is replaced with a new DefaultVertexFetcher rather than null, which
        /// keeps AdditionalMacros, PrepareModify and PrepareShader usable; objects of other types
        /// are ignored.
        /// </summary>
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)
            {
                this.fetcher = new DefaultVertexFetcher();
                CompileShader();
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)
            {
                this.fetcher = (SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)instance;
                CompileShader();
            }
        }

        /// <summary>
        /// The single macro comes from whichever fetcher is current at compile time, which is why
        /// both sink handlers call CompileShader after swapping the fetcher.
        /// </summary>
        protected override ShaderMacro[] AdditionalMacros
        {
            get
            {
                return new ShaderMacro[] { fetcher.Macro };
            }
        }


        protected override string ShaderHostName
        {
            get { return "DisplaceVertex2"; }
        }

        protected override bool AllowDirection
        {
            get
            {
                return true;
            }
        }

        protected override bool AllowOperator
        {
            get
            {
                return true;
            }
        }

        protected override bool DefaultDisplace
        {
            get { return false; }
        }


       

      

        /// <summary>
        /// Lets the fetcher prepare the geometry before PrepareShader binds buffers and dispatches.
        /// </summary>
        protected override void PrepareModify(FeralTic.DX11.RenderContext context, SeldaVik.Core.DX11.Rendering.StructuredGeometry geom)
        {
            this.fetcher.PreProcess(context, geom);
        }
        /// <summary>
        /// Binds the fixed (1, 1, 1) strength and the writable position and normal buffers first,
        /// then passes the shader to the fetcher's Dispatch, so those bindings are in place when
        /// the fetcher dispatches.
        /// </summary>
        protected override void PrepareShader(IComputeGeometryObject geometry)
        {
            this.ShaderInstance.SetBySemantic("EXTRUDESTRENGTH", new Vector3(1.0f));
            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", geometry.Geometry.Vertices.PositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWNORMALSBUFFER", geometry.Geometry.Vertices.NormalsBuffer.UnorderedView);
            this.fetcher.Dispatch(this.RenderContext, this.ShaderInstance, geometry.Geometry);
        }

        protected override bool PerVertex
        {
            get { return true; }
        }

        protected override bool AutoDispatch
        {
            get
            {
                return true;
            }
        }
    }
}
