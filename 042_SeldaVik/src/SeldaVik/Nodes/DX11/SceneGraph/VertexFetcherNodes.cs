/*
 * Defines three scene graph nodes. Each one creates a vertex fetcher and binds it as the
 * container's IComputeVertexFetcher, so the node itself only holds parameters and forwards their
 * values. The pass range and pass index nodes copy integer parameters into fetcher properties
 * whenever a value changes, taking the absolute value. The predicate node wires a triangle
 * predicate handler into a selector and that selector into the fetcher, all on the container's
 * render device.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph
{
    [SceneGraphNode(Name="PassRange",Category="VertexFetch",SubCategory="",SystemName="flt.dx11.sg.vfetch.passrange")]
    public class PassRangeFetcherNode: ISceneGraphNodeInstance
    {
    
    private INodeParameter<int> startoffset;
    private INodeParameter<int> endoffset;

    private PassRangeVertexFetcher fetcher;

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
        this.fetcher = new PassRangeVertexFetcher();

        // Other nodes see the fetcher object, not this node, when they ask for
        // IComputeVertexFetcher.
        container.BindInterface<IComputeVertexFetcher>(this.fetcher);

        this.startoffset = container.CreateParameter("Start Offset", 0);
        // Negative offsets become positive, so both -3 and 3 set a start pass index of 3.
        this.startoffset.ValueChanged+= (s, e)=> this.fetcher.StartPassIndex = Math.Abs(this.startoffset.Value);
        this.endoffset = container.CreateParameter("End Offset", 0);
        // Same absolute-value rule for the end index; a value of -1 sets EndPassIndex to 1.
        this.endoffset.ValueChanged += (s, e) => this.fetcher.EndPassIndex = Math.Abs(this.endoffset.Value);
    }

    public void Dispose()
    {
        
    }
    }

[SceneGraphNode(Name="Predicate",Category="VertexFetch",SubCategory="",SystemName="flt.dx11.sg.vfetch.predicate")]
    public class PredicateFetcherNode: ISceneGraphNodeInstance
    {
        private PredicatedVertexSelector selector;
        private PredicatedVertexFetcher fetcher;

        private GenericHandler<TrianglePredicateBuilder> handler;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.handler = new GenericHandler<TrianglePredicateBuilder>(container);
            // The selector receives the handler itself, not a builder taken from it, so it can
            // reach whichever predicate builder the handler holds when it runs.
            this.selector = new PredicatedVertexSelector(container.RenderDevice,this.handler);
            this.fetcher = new PredicatedVertexFetcher(container.RenderDevice, this.selector);

            container.BindInterface<IComputeVertexFetcher>(this.fetcher);
        }
        public void Dispose()
        {

        }
    }

[SceneGraphNode(Name="PassIndex",Category="VertexFetch",SubCategory="",SystemName="flt.dx11.sg.vfetch.passindex")]
    public class PassOffsetFetcherNode: ISceneGraphNodeInstance
    {
    private INodeParameter<int> passoffset;

    private PassOffsetVertexFetcher fetcher;

    public void AssignContainer(ISceneGraphNodeContainer container)
    {
        this.fetcher = new PassOffsetVertexFetcher();

        container.BindInterface<IComputeVertexFetcher>(this.fetcher);

        this.passoffset = container.CreateParameter("Offset", 0);
        // Uses the same absolute-value rule: an offset of -2 sets PassIndex to 2.
        this.passoffset.ValueChanged+= (s, e)=> this.fetcher.PassIndex = Math.Abs(this.passoffset.Value);

    }

    public void Dispose()
    {
        
    }
    }
}
