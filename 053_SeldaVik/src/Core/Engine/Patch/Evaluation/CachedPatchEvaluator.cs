/*
 * Runs the nodes of a patch in dependency order, syncing each node's pins before its evaluate
 * action runs. AttachNode, DetachNode, AttachLink and DetachLink keep three things up to date: a
 * NodeCache per node, a parallel DidRun status list and each node's parent list. Every such change
 * clears the cached orderings through Resort. On its next call, Evaluate rebuilds those orderings
 * and then takes one of three paths: a compiled expression block (UseSingleRun), a flat array of
 * Process delegates (UseSortedList), or a recursive walk that checks DidRun flags. Node indices
 * must match list positions, which Reindex restores after each attach or detach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    public class CachedPatchEvaluator
    {
        List<NodeCache> nodeCache;
        StructList<EvaluationStatus> evaluationStatus;
        List<NodeCache> initial;
        Action[] topologicalSorted;
        Action singleRun;

        /// <summary>
        /// Linear search by reference equality over the cache list. Returns -1 when the node is not
        /// attached, and callers that index a list with that value throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int IndexOf(INode node)
        {
            for (int i=0;i<nodeCache.Count;i++)
            {
                if (nodeCache[i].Node ==  node) return i;
            }
            return -1;
        }
        /// <summary>
        /// Chooses the flat sorted array over the recursive walk. It is ignored when UseSingleRun
        /// is set, because Evaluate checks that flag first.
        /// </summary>
        public bool UseSortedList;

        public CachedPatchEvaluator()
            {
                nodeCache = new List<NodeCache>(256);
                evaluationStatus = new StructList<EvaluationStatus>(256);
                initial = new List<NodeCache>(32);
            }


        /// <summary>
        /// Clears every DidRun flag before a recursive pass. It writes through InternalArray so
        /// that the stored struct elements change in place.
        /// </summary>
        void Reset()
        {
            var statusArray = evaluationStatus.InternalArray;

            for (int i=0;i<evaluationStatus.Count;i++)
            {
                statusArray[i].DidRun = false;
            }
        }

        /// <summary>
        /// Sets each cache's Index to its list position, which ProcessNode uses to find the node's
        /// DidRun entry. This is needed after any insert or removal, because removing an entry
        /// shifts every later position down by one.
        /// </summary>
        void Reindex()
        {
            for (int i =0;i<nodeCache.Count;i++)
            {
                nodeCache[i].Index = i;
            }
        }

        bool optimizeSync;

        public bool OptimizeSync
        {
            get { return optimizeSync; }
            // Changing the flag rebuilds every node's SyncPins, keeping only AlwaysSync pins when
            // the flag is true. It then drops the orderings, because the compiled block holds the
            // old pin objects.
            set
            {
                if (optimizeSync!=value)
                {
                    optimizeSync = value;
                    for (int i=0;i<nodeCache.Count;i++)
                    {
                        nodeCache[i].RefreshSync(optimizeSync);
                    }
                    Resort();
                }
            }
        }
        public bool UseSingleRun { get; set; }

        public void Evaluate()
        {
            // The orderings are rebuilt here after any structural change, even when the recursive
            // path ends up being used.
            if (topologicalSorted == null) BuildTopo();
            if (UseSingleRun)
            {
                singleRun();
            }
            else

                if (UseSortedList)
            {
                for (int i=0;i<topologicalSorted.Length;i++)
                {
                    topologicalSorted[i]();
                }
            }
            else
            {


                Reset();

                // evaluationStatus and nodeCache always have the same count, since attach and
                // detach add and remove at the same index in both.
                for (int i = 0; i < evaluationStatus.Count; i++)
                {
                   ProcessNode(nodeCache[i]);
                }
            }
        }

        /// <summary>
        /// Drops both cached orderings so the next Evaluate rebuilds them from the current graph.
        /// </summary>
        private void Resort()
        {
            singleRun = null;
            topologicalSorted = null;
        }

        /// <summary>
        /// Orders the nodes so that parents come before children. Example: A has no parent, B has
        /// parent A, C has parents A and B, attached in that order. Traversal gives A, A, B, A, A,
        /// B, C, and removing duplicates leaves A, B, C. That single order feeds both the delegate
        /// array and the compiled block. In the block, each node syncs its pins and then calls
        /// Evaluate on its NodeInstance directly, not its EvaluateAction.
        /// </summary>
        void BuildTopo()
        {
            List<NodeCache> foundcaches = new List<NodeCache>();

            for (int i =0;i<evaluationStatus.Count;i++)
            {
                Traverse(nodeCache[i], foundcaches);
            }



            // The first occurrence of a repeated node decides its position, so every node comes
            // after its parents.
            List<NodeCache> noduplicates = new List<NodeCache>();
            foreach (var item in foundcaches)
            {
                if (!noduplicates.Contains(item))
                {
                    noduplicates.Add(item);
                }
            }

            topologicalSorted = new Action[noduplicates.Count];
            for (int i = 0; i<noduplicates.Count;i++)
            {
                var cache = noduplicates[i];
                topologicalSorted[i] = cache.Process;
            }

            List<Expression> expressions = new List<Expression>();

            for (int j=0;j<noduplicates.Count;j++)
            {
                var cache = noduplicates[j];
                for (int i=0;i<cache.SyncPins.Length;i++)
                {
                    var syncpin = cache.SyncPins[i];
                    // Each sync pin object is captured as a constant, so the block keeps calling
                    // the pins that existed when it was compiled. Resort forces a rebuild when
                    // they change.
                    var sync_c = Expression.Constant(syncpin);
                    var sync_mc = Expression.Call(sync_c, "Sync", new Type[0]);
                    expressions.Add(sync_mc);
                }

                var instance = Expression.Constant(cache.Node.NodeInstance);

                var evaluate_mc = Expression.Call(instance, "Evaluate", new Type[0]);
                expressions.Add(evaluate_mc);
            }

            // .NET Framework refuses a block of no expressions, as a patch with no nodes gives.
            if (expressions.Count == 0) expressions.Add(Expression.Empty());
            var block = Expression.Block(expressions.ToArray());

             singleRun = Expression.Lambda<Action>(block).Compile();

        }
        

        /// <summary>
        /// Depth-first, with parents added before the node and no visited set. A parent reached by
        /// several paths is added once per path, and ParentNodes must contain no cycle or the
        /// recursion never ends.
        /// </summary>
        void Traverse(NodeCache node,List<NodeCache> list)
        {
            for (int i=0;i<node.ParentNodes.Length;i++)
            {
                Traverse(node.ParentNodes[i], list);
            }

            list.Add(node);

        }

        /// <summary>
        /// In the recursive pass, the flow-control parent (if any) runs before the data parents,
        /// then the node itself runs. The DidRun flag stops a node shared by several children from
        /// running twice in one pass. AttachNode sets FlowControlParent to null and nothing in this
        /// class assigns it afterwards.
        /// </summary>
        void ProcessNode(NodeCache node)
        {
            if (evaluationStatus[node.Index].DidRun) return;

            if (node.FlowControlParent!=null)
            {
                ProcessNode(node.FlowControlParent);

                for (int i=0;i<node.ParentNodes.Length;i++)
                {
                    ProcessNode(node.ParentNodes[i]);
                }
            }
            else
            {
                for (int i = 0; i < node.ParentNodes.Length; i++)
                {
                    ProcessNode(node.ParentNodes[i]);
                }
            }

            node.Process();

            evaluationStatus.InternalArray[node.Index].DidRun = true;

        }

        /// <summary>
        /// Adds the node with no parents; its parent list is filled only when AttachLink or
        /// DetachLink rebuilds it. RefreshSync is called without the OptimizeSync setting, so the
        /// new node keeps all its synchronisable pins. Nodes flagged mustevaluate also go into the
        /// initial list.
        /// </summary>
        public void AttachNode(INode node, Action evaluateAction,bool mustevaluate)
        {
            var cache = new NodeCache
            {
                EvaluateAction = evaluateAction,
                FlowControlParent = null,
                Index = -1,
                Node = node,
                ParentNodes = new NodeCache[0],
                SyncPins = null
            };


            cache.RefreshSync();

            nodeCache.Add(cache);
            evaluationStatus.Add(new EvaluationStatus());

            if (mustevaluate)
            {
                initial.Add(cache);
            }

            Reindex();
            Resort();
        }

        /// <summary>
        /// Removes the cache and its status at the same index so the two lists stay parallel. For a
        /// node that is not attached, IndexOf returns -1 and the indexer throws.
        /// </summary>
        public void DetachNode(INode node)
        {
            var index = IndexOf(node);
            var cache = nodeCache[index];
            nodeCache.RemoveAt(index);
            evaluationStatus.RemoveAt(index);
            if (initial.Contains(cache))
            {
                initial.Remove(cache);
            }
            Reindex();
            Resort();
        }

        public void AttachLink(ILink link)
        {
            // Only links into Data sink pins form dependencies; any other link leaves the ordering
            // unchanged.
            if (link.Sink.PinType != PinType.Data) return;

            var index = IndexOf(link.Sink.ParentNode);
            var cache = nodeCache[index];
            // The parent list is rebuilt from all of the sink node's pins, not just this link, so
            // it reflects the node's whole current wiring.
            RebuildParentCache(cache);
            Resort();
            
        }

        public void DetachLink(ILink link)
        {
            if (link.Sink.PinType != PinType.Data) return;

            var index = IndexOf(link.Sink.ParentNode);
            var cache = nodeCache[index];
            RebuildParentCache(cache);
            Resort();
        }

        /// <summary>
        /// Collects each distinct node connected to one of this node's connected Data sink pins.
        /// Every such source node must be attached, or the -1 index throws. SyncPins is then
        /// refreshed without the OptimizeSync filter.
        /// </summary>
        void RebuildParentCache(NodeCache node)
        {
            List<NodeCache> caches = new List<NodeCache>();
            for (int i=0;i<node.Node.Pins.Count;i++)
            {
                var pin = node.Node.Pins[i];

                if (pin.Direction == PinDirection.Sink && pin.PinType == PinType.Data && pin.IsConnected)
                {

                    for (int j=0;j<pin.ConnectedPins.Count;j++)
                    {
                        var cpin = pin.ConnectedPins[j];
                        var cache = nodeCache[IndexOf(cpin.ParentNode)];
                        if (!caches.Contains(cache))
                        {
                            caches.Add(cache);
                        }
                    }
                }
            }

            node.ParentNodes = caches.ToArray();
            node.RefreshSync();
        }

        /// <summary>
        /// Per-node record: the node, its parent caches, an optional flow-control parent, the pins
        /// to sync before evaluation, the evaluate action, and its position in the evaluator's
        /// lists.
        /// </summary>
        private class NodeCache
        {
            public INode Node;
            public NodeCache[] ParentNodes;
            public NodeCache FlowControlParent;
            public ISynchronizable[] SyncPins;
            public Action EvaluateAction;
            
            public int Index;

            /// <summary>
            /// Syncs every cached pin before running the action, so the values pulled by Sync come
            /// from parents that already ran earlier in the same pass.
            /// </summary>
            public void Process()
            {
                for (int i =0;i<SyncPins.Length;i++)
                {
                    SyncPins[i].Sync();
                }

                EvaluateAction();
            }

            /// <summary>
            /// Collects the RawInstance of each pin that implements ISynchronizable. With optimise
            /// set to true, only those whose AlwaysSync is true are kept.
            /// </summary>
            public void RefreshSync(bool optimise=false)
            {
                SyncPins = Node.Pins.Where(p => p.RawInstance is ISynchronizable).Select(p => (ISynchronizable)p.RawInstance).ToArray();
                if (optimise)
                {
                    SyncPins = SyncPins.Where(sp => sp.AlwaysSync).ToArray();
                }
            }

        }

        private struct EvaluationStatus
        {
            public bool DidRun;
        }

    }
}
