/*
 * A patch whose nodes all get a RootNodeContainer and a RootPatchPinFactory and are run by one
 * SimplePatchEvaluator, which also serves as the base class's recorder. CreateNode builds each
 * node and registers it with the evaluator, and OnNodeRemoved unregisters it. DoEvaluate first
 * tells the evaluator which node's container is watched, then runs the patch in Context. Every
 * RootPatch gets the same fixed Id.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Engine.Patch.Evaluation;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Graph.Model.Root
{
    public class RootPatch : AbstractPatch
    {
        
        public static readonly Guid RootPatchId = new Guid("ADAA881B-A806-4961-A963-11141FD59845");
       
        public override bool PinToolTipName
        {
            get
            {
                return true;
            }
        }

        public override bool ShowInputPinsInInspector
        {
            get
            {
                return true;
            }
        }

        public override bool ShowOutputPinsInInspector
        {
            get
            {
                return true;
            }
        }

        public RootPatch()
        {
            Id = RootPatchId;
            evaluator = new SimplePatchEvaluator<RootNodeContainer>();
            recorder = evaluator;
            
        }

        protected override void EarlyEvaluate(INodeContainer node)
        {
            // The cast throws InvalidCastException for any other container type.
            var container = (RootNodeContainer)node;
            evaluator.Evaluate(container);
        }

        private SimplePatchEvaluator<RootNodeContainer> evaluator;

        public SimplePatchEvaluator<RootNodeContainer> Evaluator { get { return evaluator; } }
        protected override void DoEvaluate()
        {
            // watchedNode must be a Core Node. Its container goes to the evaluator, and null
            // clears the earlier choice.
            if (watchedNode != null)
            {
                var node = (SeldaVik.Core.Model.Graph.Node)watchedNode;
                evaluator.watchednode = (RootNodeContainer)node.NodeContainer;
            }
            else
            {
                evaluator.watchednode = null;
            }

            evaluator.Evaluate(Context);
        }

        protected override void OnNodeRemoved(Core.Model.Graph.Node node)
        {
            evaluator.UnregisterNode(node);
        }
        protected override void CreateNode(Core.Model.Graph.Node node, NodeInstanceCreationArguments args)
        {
            var container = new RootNodeContainer();
            container.SetTitle(args.Metadata.Name);

            var p = new RootPatchPinFactory();
            // The factory is bound to the model node before Construct, because its Create methods
            // add pins to that node.
            p.SetNode(node);
            container.Construct(node.Id, p, Context, args);

            var runtimeargs = new NodeRuntimeArgs(container, container.Instance, this, args);

            node.Initialize(runtimeargs);
            // A nested patch is initialized only after its node has received the runtime args.
            if (node.IsPatch)
            {
                node.AsPatch.Initialize();
            }

            // An inlet gets the pin factory of ParentContainer, the container that holds this
            // patch. ParentContainer must be an IRootNodeContainer, which
            // RootSubPatchNodeInstance.AssignContainer provides.
            if (node.NodeInstance is IInletNode<SeldaVik.Runtime.Graph.IRootPatchPinFactory>)
            {
                var inlet = (IInletNode<IRootPatchPinFactory>)node.NodeInstance;
                var pc = (IRootNodeContainer)this.ParentContainer;
                inlet.SetSubPinFactory(pc.PinFactory);
            }

            var rootContainerInstance = (IRootNodeInstance)container.Instance;
            // The callback evaluates the node's instance. The metadata's AlwaysRun flag goes to
            // the evaluator with it.
            evaluator.RegisterNode(node, container, () => rootContainerInstance.Evaluate(), args.Metadata.AlwaysRun);
        }
    }
}
