/*
 * Mirrors a whole node from another patch inside an automaton. ExposeNode keeps the container
 * title in step with the node's title and wraps each exposable parameter through
 * ExposedParameterFactory. Evaluate pushes updates through those wrappers. Serialization stores
 * only the node Id as a string. Loading parses it into NodeId and raises Loaded so the owning
 * patch can find the node and call ExposeNode. AssignContainer must run before ExposeNode, because
 * ExposeNode reads the container's pin factory and title setter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.API;

namespace SeldaVik.Graph.Model.Automaton
{
    [AutomatonNode(Category = "Automaton",Name = "OutletNode", SystemName = "flt.automaton.outletnode", ShowInList=false)]
    public class AutomatonNodeOutletNodeInstance : IAutomatonNodeInstance, ISerializableContent
    {
        private IAutomatonNodeContainer container;
        private Core.Model.Graph.Node exposedNode;
        /// <summary>
        /// Holds one wrapper for each parameter the factory accepted, in exposure order; nothing
        /// here removes entries.
        /// </summary>
        private readonly List<IExposedParameter> prms = new List<IExposedParameter>();
        
		public SeldaVik.Core.Model.Graph.Node ExposedNode
		{
			get
			{
				return exposedNode;
			}
		}

		public AutomatonNodeOutletNodeInstance()
		{
		}

        public void ExposeNode(Core.Model.Graph.Node n)
        {
            exposedNode = n;
            // handling changes to the node
            exposedNode.Renamed += (s, e) => ((IAutomatonNodeContainer)container).SetTitle(n.Title);
            ((IAutomatonNodeContainer)container).SetTitle(n.Title);

            // Parameters flagged NonExposable are skipped; the casts assume every entry in
            // Parameters is an INodeParameter.
            exposedNode.Parameters.Where(p => !((INodeParameter)p).NonExposable).ToList().ForEach(p => ExposeParameter(n, (INodeParameter)p));
        }

        public bool IsConnected(INodeParameter p)
        {
            // Matches by reference against each wrapper's RawParameter, so a parameter the factory
            // rejected reports false.
            var exposedParam = prms.Where(prm => prm.RawParameter == p).FirstOrDefault();
            if (exposedParam == null)
                return false;

            return exposedParam.IsConnected;
        }

        private void AttachExposedParameter(IExposedParameter p)
        {
            this.prms.Add(p);
        }

		private void ExposeParameter(Core.Model.Graph.Node n, INodeParameter p)
		{
            var prm = ExposedParameterFactory.Create(n, p, container.PinFactory);

			if (prm != null)
			{
                AttachExposedParameter(prm);
            }
		}

		public event EventHandler Loaded;

		public object SerializedContentObject
		{
			get
			{
				// Before any node is exposed, this serializes as an empty string rather than an
				// Id.
				return exposedNode != null ? exposedNode.Id.ToString() : "";
			}
			set
			{
				// Only NodeId is restored here; exposedNode stays unset until a Loaded handler
				// calls ExposeNode. A string that is not in Guid format makes the Guid constructor
				// throw.
				NodeId = new Guid(value.ToString());

				if (Loaded != null)
				{
					Loaded(this, new EventArgs());
				}
			}
		}

		public bool ApplyPostProperties => false;

		public Type SerializedContentType
		{
			get { return typeof(string); }
		}

		public Guid NodeId
		{
			get; private set;
		}

		public void Evaluate()
		{
			// Each wrapper's Update runs once per evaluation, in the order the parameters were
			// exposed.
			this.prms.ForEach(pe=>pe.Update());
		}

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;
		}
	}
}
