/*
 * A root patch node that hosts a SceneGraphPatch and mirrors each connected event pin as a
 * read-only state node inside it. On connect it builds a SceneGraphStateInstance<T> node and an
 * EventSourcePin<T> output for the pin's inner type. It places the node at the id and position
 * GetInfo reports for the pin's parent. Three dictionaries keyed by the pin hold the node, the
 * state instance and the source pin. BeforeEvaluate copies each pin's raw state into its source
 * pin, and disconnect removes the node and all three entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.Engine.Nodes;
using SeldaVik.Core.Model.Graph;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Interface.RootPatch;
using SeldaVik.Graph.Model;
using SeldaVik.Core.Application;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.DX11
{
    [RootPatchNode(Name="SceneDX11",Category = "Patches", Unique = false, AlwaysRun = false, SystemName = "flt.root.dx11.scengraph")]
    public class SceneGraphNodeInstance : BasePatchNodeInstance<SceneGraphPatch>
    {
        private Project project;
        private readonly RenderDevice device;
        private readonly RenderContext dxcontext;
        private readonly SceneGraphNodeFactory containerFactory;
        private readonly ISceneManager renderer;
        /// <summary>
        /// These three maps are always added to and removed from together, so they share the same
        /// keys.
        /// </summary>
        private Dictionary<IEventPinInstance, Node> statenodes = new Dictionary<IEventPinInstance, Node>();
        private Dictionary<IEventPinInstance, ISceneGraphStateInstance> st = new Dictionary<IEventPinInstance, ISceneGraphStateInstance>();
        private Dictionary<IEventPinInstance, IEventSourcePin> src = new Dictionary<IEventPinInstance, IEventSourcePin>();

        public SceneGraphNodeInstance(RenderDevice device, RenderContext context,ISceneManager renderer,Project project,SceneGraphNodeFactory snFac)
        {
            this.project = project;
            this.renderer = renderer;
            this.device = device;
            this.dxcontext = context;
            this.containerFactory = snFac;
        }


        protected override void CreateControl()
        {
            // This is the point where the patch receives the manager and container factory it
            // needs before creating nodes.
            patch.AttachManager(renderer, containerFactory.Factory);

        }

        protected override void BeforeEvaluate()
        {
            foreach (IEventPinInstance ia in st.Keys)
            {
                // Only pins that passed through EventPinConnected are keys, and those were already
                // cast to IEventSourcePin there.
                IEventSourcePin s = (IEventSourcePin)ia;
                src[ia].SetRawState(s.RawState);
            }
            
        }

        protected override void Initialized()
        {
        }


        protected override void EventPinConnected(IEventPinInstance pin)
        {
            Node parent = ((AbstractPatch)project.MainGraph.RootPatch).FindParentNode(pin);
            // When the parent had a state node before, the new one reuses its id and position. If
            // the old one had id g at (120, 40), the new node is g at (120, 40), so a reconnected
            // pin reappears in place.
            StateNodeInfo info = this.patch.GetInfo(parent.Id);
            Node statenode;
            if (info == null)
            {
                statenode = new Node(new NodeCreationArgs(pin.Name, 0, 0));
            }
            else
            {
                statenode = new Node(new NodeCreationArgs(pin.Name, info.X, info.Y,info.Id));
            }
            Type t = typeof(SceneGraphStateInstance<>);
            var gt = t.MakeGenericType(pin.InnerType);
            var container = containerFactory.CreateContainer(renderer, statenode, Container.Context,gt,pin.Name);
            // No creation arguments are passed; the state node is described only by its container.
            statenode.Initialize(new NodeRuntimeArgs(container, container.Instance, Patch, null));
            statenode.IsState = true;
            statenode.StateParent = parent;
            statenode.IsReadOnly = true;
            statenode.InvalidatePins();
            var state = (ISceneGraphStateInstance)statenode.NodeInstance;
            // The state instance receives the pin's raw state once, here; per-frame updates go
            // through the source pin.
            state.AssignState(((IEventSourcePin)pin).RawState);

            Type et = typeof(EventSourcePin<>);
            Type egt = et.MakeGenericType(pin.InnerType);
            IEventSourcePin src = (IEventSourcePin)Activator.CreateInstance(egt);
            src.SetRawState(((IEventSourcePin)pin).RawState);


            // The output pin sits 5 units left of the node's right edge and 8 down.
            statenode.AddPin(new EventPin(statenode,
                                          (int)statenode.Width - 5,
                                          8,
                                          src,
                                          false,
                                          true));


            statenode.InvalidatePins();

            // This records the node under its parent's id in the patch, and that entry survives
            // disconnection for later reuse.
            this.patch.AddAssembledNode(statenode);
            // Add throws ArgumentException if the same pin is connected again without a disconnect
            // in between.
            statenodes.Add(pin, statenode);
            st.Add(pin, state);
            this.src.Add(pin, src);

        }

        protected override void EventPinDisconnected(IEventPinInstance pin)
        {
            // The indexer throws KeyNotFoundException for a pin that was never connected.
            Node stnode = statenodes[pin];
            patch.RemoveNode(this, stnode);
            statenodes.Remove(pin);
            st.Remove(pin);
            src.Remove(pin);
        }
    }
}
