using System;
using System.Collections.Generic;


namespace SeldaVik.Runtime.Graph
{


    /// <summary>
    /// Defines a simple container around a root patch.
    /// </summary>
    public class MainGraph : IDisposable
    {
        private readonly IPatch rootPatch;

        private readonly IPatch automatonPatch;

        /// <summary>
        /// An optional callback to perform additional teardown actions.
        /// </summary>
        private readonly Action disposeAction;

        /// <summary>
        /// The host invokes the action to evaluate the patch.
        /// </summary>
        private readonly Action evaluateAction;

        private Dictionary<Guid, IPatch> subpatchDictionary;
        private Dictionary<IPatch, INode> patchToNodeDictionary;

        private List<IPatch> subpatchList;

        public IPatch RootPatch
        {
            get { return this.rootPatch; }
        }

        public IPatch AutomatonPatch
        {
            get { return this.automatonPatch; }
        }

        public IReadOnlyList<IPatch> SubPatches
        {
            get { return this.subpatchList; }
        }

        /// <summary>
        /// Creates a container for the given root patch. The root patch and the evaluate action cannot be null.
        /// </summary>
        /// <param name="rootPatch">A root patch</param>
        /// <param name="disposeAction">An optional callback to perform additional teardown actions</param>
        /// <param name="evaluateAction">The callback may be invoked to evaluate the patch.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public MainGraph(IPatch rootPatch, Action evaluateAction, Action disposeAction)
        {
            // Only the root patch and the evaluate action are required; a null disposeAction is
            // allowed and skipped in Dispose.
            if (rootPatch == null) throw new ArgumentNullException("rootPatch");
            if (evaluateAction == null) throw new ArgumentNullException("evaluateAction");

            this.rootPatch = rootPatch;
            this.disposeAction = disposeAction;
            this.evaluateAction = evaluateAction;
            // Subpatches are kept three ways: by the owning node's Id, by patch back to its node,
            // and as a list in insertion order. AddPatch keeps all three in step.
            this.subpatchDictionary = new Dictionary<Guid, IPatch>();
            this.patchToNodeDictionary = new Dictionary<IPatch, INode>();
            this.subpatchList = new List<IPatch>();
        }

        /// <summary>
        /// Creates a container for the given root patch and the top-level automaton patch beside it.
        /// </summary>
        public MainGraph(IPatch rootPatch, IPatch automatonPatch, Action evaluateAction, Action disposeAction)
            : this(rootPatch, evaluateAction, disposeAction)
        {
            this.automatonPatch = automatonPatch;
        }

        public void Evaluate()
        {
            this.evaluateAction();
        }

        /// <summary>
        /// Registers a subpatch under the Id of the node that hosts it. A second call with the same
        /// node Id is ignored, so the first patch registered for a node stays.
        /// </summary>
        public void AddPatch(INode node, IPatch patch)
        {
            // The check uses the node Id only. Adding the same patch under a different node would
            // throw from patchToNodeDictionary.Add, after the Id entry was already added.
            if (!subpatchDictionary.ContainsKey(node.Id))
            {
                this.subpatchDictionary.Add(node.Id, patch);
                this.patchToNodeDictionary.Add(patch, node);
                this.subpatchList.Add(patch);
            }
        }

        /// <summary>
        /// Searches the root patch first, then each subpatch in the order it was added. Returns
        /// null if no patch holds the Id.
        /// </summary>
        public INode FindNode(Guid uid)
        {
            INode node = null;

            // Check if the node is in the root patch
            node = rootPatch.FindNode(uid);
            if (node == null)
            {
                // Check if the node is in any of the root patch's subpatches
                foreach (var patch in subpatchList)
                {
                    // Once a node is found, later subpatches are not searched, so the first match
                    // wins.
                    if (node == null)
                    {
                        node = patch.FindNode(uid);
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Find the given patch using its unique ID.
        /// </summary>
        /// <param name="uid"></param>
        /// <returns>The patch, or null if it is not found.</returns>
        public IPatch FindPatch(Guid uid)
        {
            // The root patch is never in subpatchDictionary, so it is checked separately by its
            // own Id.
            if (uid == this.rootPatch.Id)
            {
                return this.rootPatch;
            }
            else if (subpatchDictionary.ContainsKey(uid))
            {
                return this.subpatchDictionary[uid];
            }

            return null;
        }

        /// <summary>
        /// Given a Patch, returns its Node from the cache.
        /// </summary>
        /// <param name="patch"></param>
        /// <returns></returns>
        public INode GetNode(IPatch patch)
        {
            // Throws KeyNotFoundException for any patch not passed to AddPatch, including the root
            // patch.
            return this.patchToNodeDictionary[patch];
        }

        public void Dispose()
        {
            // The callback runs before the caches are cleared, so it can still query subpatches
            // and nodes.
            if (this.disposeAction != null)
                this.disposeAction();

            this.subpatchDictionary.Clear();
            this.patchToNodeDictionary.Clear();
            this.subpatchList.Clear();
        }

    }
}
