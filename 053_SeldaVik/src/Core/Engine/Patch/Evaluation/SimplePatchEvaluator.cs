/*
 * Evaluates nodes on demand by pulling their inputs. Processing a node first processes the
 * upstream nodes connected to its Data sink pins, then syncs those pins and runs the node's
 * evaluate action once. Each registered node is held in a NodeWrapper whose Evaluated flag stops
 * repeat runs. Reset clears all flags, and the first evaluation after a reset registers an
 * end-of-frame action that resets them again. A flow-control container whose switch is off is
 * marked evaluated without running, and lazy evaluators choose which inputs to pull. Per-node
 * evaluation time is recorded when timing is switched on for that node.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SeldaVik.Core.Engine.Patch.Evaluation
{
    public class SimplePatchEvaluator<T>:INodeTimingRecorder where T:INodeContainer
    {
        List<NodeWrapper<T>> toeval;
        List<NodeWrapper<T>> containers;
        Dictionary<INode, NodeWrapper<T>> nodedic;
        Stopwatch stopwatch;

        public SimplePatchEvaluator()
        {
            toeval = new List<NodeWrapper<T>>();
            containers = new List<NodeWrapper<T>>();
            nodedic = new Dictionary<INode, NodeWrapper<T>>();
            stopwatch = new Stopwatch();
        }

        /// <summary>
        /// True while an end-of-frame reset is pending, so only one reset action is registered
        /// between resets. Reset sets it back to false.
        /// </summary>
        private bool ResetSent = false;

        void Reset()
        {
            for (int i = 0; i < containers.Count; i++)
            {
                containers[i].Reset();
            }
            ResetSent = false;
        }

        /// <summary>
        /// Container that Evaluate(IFlareContext) and EvaluateForced pull after the must-evaluate
        /// nodes; when it is null, that step is skipped.
        /// </summary>
        public T watchednode;

        /// <summary>
        /// Evaluates one container on request without clearing flags first, so nodes already run
        /// since the last reset are not run again. A container that was never registered is
        /// ignored.
        /// </summary>
        public void Evaluate(T node)
        {
           
            if (!ResetSent)
            {
                ResetSent = true;
                node.Context.RegisterEndFrameAction(() => Reset());
            }
           

                var containerToEvaluate = FindContainer(node);
                if (containerToEvaluate != null)
                {
                    ProcessNode(containerToEvaluate);
                }
        }

        /// <summary>
        /// Matches with Equals and returns null when the node is absent. AppendTiming, RemoveTiming
        /// and GetTiming use the result directly, so an unregistered node throws
        /// NullReferenceException there.
        /// </summary>
        NodeWrapper<T> FindNode(INode node)
        {
            for (int i = 0; i < containers.Count; i++)
            {
                if (containers[i].Node.Equals(node))
                {
                    return containers[i];
                }
            }
            return null;
        }

        NodeWrapper<T> FindContainer(T container)
        {
            for (int i = 0; i < containers.Count; i++)
            {
                var c = containers[i].Container;
                if (c.Equals(container))
                {
                    return containers[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Starts a fresh pass: clears all flags, pulls every must-evaluate node, then the watched
        /// container, and makes sure a reset is queued for the end of the frame.
        /// </summary>
        public void Evaluate(IFlareContext context)
        {
            Reset();

            for (int i = 0; i < toeval.Count; i++)
            {
                ProcessNode(toeval[i]);
            }

            if (watchednode != null)
            {
                var containerToEvaluate = FindContainer(watchednode);
                if (containerToEvaluate != null)
                {
                    ProcessNode(containerToEvaluate);
                }
            }

            if (!ResetSent)
            {
                ResetSent = true;
                context.RegisterEndFrameAction(() => Reset());
            }
        }

        /// <summary>
        /// Same pass as Evaluate, but the watched container is pulled with
        /// ProcessNodeIgnoreSwitches. If a must-evaluate node already ran it, the forced path
        /// returns at once.
        /// </summary>
        public void EvaluateForced(IFlareContext context)
        {
            Reset();

            for (int i = 0; i < toeval.Count; i++)
            {
                ProcessNode(toeval[i]);
            }

            if (watchednode != null)
            {
                var containerToEvaluate = FindContainer(watchednode);
                if (containerToEvaluate != null)
                {
                    ProcessNodeIgnoreSwitches(containerToEvaluate);
                }
            }

            if (!ResetSent)
            {
                ResetSent = true;
                context.RegisterEndFrameAction(() => Reset());
            }
        }

        /// <summary>
        /// Pulls every Data sink pin regardless of flow control or laziness. Upstream nodes still
        /// go through ProcessNode, so only this node ignores its switches.
        /// </summary>
        void ProcessNodeIgnoreSwitches(NodeWrapper<T> node)
        {
            if (node.Evaluated) return;

            var pins = node.Node.Pins;
              
            for (int i = 0; i < pins.Count; i++)
            {
                var p = pins[i];
                if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                {

                    if (p.IsConnected)
                    {
                        ProcessParents(p);

                    }

                    ProcessPin(p);
                }
            }

            if (node.PerformTiming )
            {
                stopwatch.Restart();

            }

            node.Evaluate();

            if (node.PerformTiming)
            {
                stopwatch.Stop();
                node.lastKnownTiming = stopwatch.Elapsed;

            }




        }

        void ProcessNode(NodeWrapper<T> node)
        {
            if (node.Evaluated) return;


            var n = node.Node;

              // The flow-control path needs both the container and its switch pin. Without a
              // switch pin, the node goes to the lazy or plain path instead.
              if (node.FlowControl!=null && node.SyncPin!=null)
            {
                var hashSwitch = node.SyncPin;
    
                if (hashSwitch != null)
                {
                    if (hashSwitch.IsConnected)
                    {
                        ProcessParents(hashSwitch);
                    }

                    ProcessPin(hashSwitch);
                }

                // The switch is read only after its pin has been synced, so its value comes from
                // the upstream node that drives it in this pass.
                if (node.FlowControl.IsFlowControlEnabled)
                {
                    var pins = node.Node.Pins;
                    {
                        for (int i = 0; i < pins.Count; i++)
                        {
                            var p = pins[i];
                            if (p != hashSwitch && p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                            {

                                if (p.IsConnected)
                                {
                                    ProcessParents(p);

                                }

                                ProcessPin(p);
                            }
                        }
                    }

                   
                }
                else
                {
                    // Marked evaluated without running, so nodes that pull from it find it done,
                    // and its action is not called in this pass.
                    node.MarkEvaluated();
                    return;
                }

            }
            else

                if (n.NodeInstance is ILazyEvaluator)
            {
                var lazy = (ILazyEvaluator)n.NodeInstance;
                var pins = node.Node.Pins;
                {
                    for (int i=0;i<pins.Count;i++)
                    {
                        var p = pins[i];
                        if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                        {
                            // Inputs the evaluator marks as lazy are skipped here; they are pulled
                            // below only if NeedsUpdate asks for them.
                            if (!lazy.IsLazy(p.RawInstance))
                            {
                                if (p.IsConnected)
                                {
                                    ProcessParents(p);

                                }

                                ProcessPin(p);


                            }
                        }
                    }

                    // Called after the non-lazy inputs are synced, so those values are already in
                    // place when NeedsUpdate is asked about each input.
                    lazy.PreEvaluate();
                    for (int i = 0; i < pins.Count; i++)
                    {
                        var p = pins[i];
                        if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                        {
                            if (lazy.NeedsUpdate(p.RawInstance))
                            {
                                if (p.IsConnected)
                                {
                                    ProcessParents(p);

                                }

                                ProcessPin(p);
                            }
                        }
                    }

                }
            }
            else
            {
                // Any other node pulls all of its Data sink pins.
                var pins = node.Node.Pins;
                for (int i=0;i<pins.Count;i++)
                {
                    var p = pins[i];
                    if (p.Direction == PinDirection.Sink && p.PinType == PinType.Data)
                    {
                        if (p.IsConnected)
                        {
                            ProcessParents(p);

                        }

                        ProcessPin(p);
                    }
                }
            }

          
             


            
            // The stopwatch is shared and restarts only after all inputs are pulled, so
            // lastKnownTiming covers this node's action and not the upstream nodes processed
            // above.
            if (node.PerformTiming)
            {
                stopwatch.Restart();

            }

            node.Evaluate();

            if (node.PerformTiming)
            {
                stopwatch.Stop();
                node.lastKnownTiming = stopwatch.Elapsed;

            }

        }

        void ProcessPin(IPin pi)
        {
            //this function does not evaluate the pin (it should be already evaluated by now)
            //it just synchronizes it - gets the ouputs directly from the buffers etc
            
            if (pi.RawInstance is ISynchronizable)
            {
                var sync = (ISynchronizable)pi.RawInstance;
                sync.Sync();
            }
       
        }
        void ProcessParents(IPin p)
        {
            //this function properly handles dependency rising 
            //it needs both pi and pi parent to be processed properly
            var pins = p.ConnectedPins;
            for (int i=0;i<pins.Count;i++)
            {
                var other = pins[i];
                                          
                    // The upstream node must be registered, or the lookup throws
                    // KeyNotFoundException. Against cycles there is only the Evaluated flag, which
                    // is set after a node runs, so the graph must be acyclic.
                    var pnode = nodedic[other.ParentNode];
                    ProcessNode(pnode);

            }
        }

        /// <summary>
        /// The dictionary Add throws ArgumentException when the node is already registered.
        /// </summary>
        public void RegisterNode(INode node,T container, Action evaluateAction, bool mustevaluate)
        {
            var nw = new NodeWrapper<T>(node, container, evaluateAction);
            containers.Add(nw);
            nodedic.Add(nw.Node, nw);

            if (mustevaluate)
            {
                toeval.Add(nw);
            }
        }

        /// <summary>
        /// Removes the wrapper from all three collections; an unregistered node throws
        /// KeyNotFoundException at the lookup.
        /// </summary>
        public void UnregisterNode(INode node)
        {
            var nw = nodedic[node];

            containers.Remove(nw);
            toeval.Remove(nw);
            nodedic.Remove(nw.Node);
        }

        public void AppendTiming(INode node)
        {
            var w = FindNode(node);
            w.PerformTiming = true;
           

        }

        public void RemoveTiming(INode node)
        {
           var w = FindNode(node);
            w.PerformTiming = false;
        }

        public TimeSpan GetTiming(INode node)
        {
            var w = FindNode(node);
            
            return w.lastKnownTiming;
        }

        /// <summary>
        /// Switches timing off for every node; the stored timings are left as they were.
        /// </summary>
        public void ClearTimings()
        {
            for (int i = 0; i < containers.Count; i++)
            {
                containers[i].PerformTiming = false;
            }
        }

        /// <summary>
        /// Compares by reference, and returns false for an unregistered node, just as for a node
        /// not yet run.
        /// </summary>
        public bool HasEvaluated(INode node)
        {
            for (int i=0;i<containers.Count;i++)
            {
                if (containers[i].Node==node)
                {
                    return containers[i].Evaluated;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls the action once per registered node with its current Evaluated flag, in
        /// registration order.
        /// </summary>
        public void ApplyDebugAction(Action<INode,bool>debugAction)
        {
            for (int i=0;i<containers.Count;i++)
            {
                debugAction(containers[i].Node, containers[i].Evaluated);
            }
        }

        /// <summary>
        /// Per-node state for one pass: the node, its container, the container's flow-control view
        /// and switch pin if it has them, the Evaluated flag and the timing data.
        /// </summary>
        public sealed class NodeWrapper<TContainer>
        {
            public readonly INode Node;
            public readonly TContainer Container;
            public readonly IFlowControl FlowControl;
            Action evaluateAction;
            bool hasEvaluated;
            public IPin SyncPin;
            public bool Evaluated { get { return hasEvaluated; } }
            public bool PerformTiming;
            public TimeSpan lastKnownTiming;
            public void Reset()
            {
                hasEvaluated = false;
                
            }

            /// <summary>
            /// The flag is set only after the action returns. If the action throws, the node still
            /// counts as not evaluated, and a later pull runs it again.
            /// </summary>
            public void Evaluate()
            {
                evaluateAction();
                hasEvaluated = true;
                
            }

            public void MarkEvaluated()
            {
                hasEvaluated = true;
            }

            public NodeWrapper(INode node,TContainer container,Action evaluateAction)
            {
                if (node == null) throw new ArgumentNullException("node");

                if (container == null) throw new ArgumentNullException("container");

                if (evaluateAction == null) throw new ArgumentNullException("evaluateAction");

                this.Node = node;
                this.Container = container;
                this.evaluateAction = evaluateAction;
                // A container that implements IFlowControl gets its switch pin looked up by the
                // raw sync object. ProcessNode uses the flow-control path only when both
                // FlowControl and SyncPin are set.
                FlowControl = container as IFlowControl;
                if (FlowControl!=null)
                {
                    SyncPin = Node.FindPinByRawInstance(FlowControl.syncObject);
                }
            }
        }
    }
}
