/*
 * Hosts a nested AutomatonPatch inside an automaton node and runs it whenever this node evaluates.
 * AssignContainer sets the patch's ParentContainer before Initialize, so nodes added during
 * initialization can see the enclosing container.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
	[AutomatonNode(Name = "SubPatch", Category = "Patches", SystemName = "flt.automaton.subpatch", Header = "Patch")]
	public class AutomatonSubPatchNodeInstance : IAutomatonNodeInstance,IPatchInstance
	{
		private IAutomatonNodeContainer container;
		private AutomatonPatch patch;

		public IPatch Patch { get{ return this.patch; } }

		public AutomatonSubPatchNodeInstance(IGlobalNodeLister nodeLister)
		{
			this.patch = new AutomatonPatch(nodeLister);
		}

		public void Evaluate()
		{
			this.patch.Evaluate();
		}

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;
			this.patch.ParentContainer = this.container;
			this.patch.Initialize(container.Context);
		}

		public void Initialize(){
		}
	}
}
