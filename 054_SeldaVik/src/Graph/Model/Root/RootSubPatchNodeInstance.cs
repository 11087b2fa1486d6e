/*
 * Node instance that wraps a nested RootPatch, so evaluating the node evaluates the patch. The
 * patch is initialized only when AssignContainer sets its ParentContainer and passes the
 * container's Context, which RootNodeContainer does right after building the instance.
 */
using SeldaVik.Core.Engine;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model.Root
{
    [RootPatchNode(Name = "SubPatch", Category = "Patches", SystemName = "flt.automaton.rootpatch", Header="Patch")]
    public class RootSubPatchNodeInstance : IRootNodeInstance, IPatchInstance
    {
        IRootNodeContainer container;

        public IPatch Patch {get { return patch; } }

        RootPatch patch;

    

        public RootSubPatchNodeInstance(IGlobalNodeLister nodeLister)
        {
            patch = new RootPatch();
        }

        public void Evaluate()
        {
            patch.Evaluate();   
        }
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            this.patch.ParentContainer = this.container;


            patch.Initialize(container.Context);
        }

        public void Initialize()
        {
        }
    }

}
