/*
 * Holds an optional local automaton for a patch, and builds it only when that patch allows
 * automata. Initialize gives it a fresh id, and SetUid keeps the id in step with it.
 */
using SeldaVik.API;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Core.Model.Graph
{
    public class LocalAutomaton
    {
        public Guid AutomatonId { get; set; }
        private AbstractPatch patch;

        private AutomatonPatch localautomaton;

        public AutomatonPatch Patch { get { return localautomaton; } }

        public LocalAutomaton(AbstractPatch patch)
        {
            this.patch = patch;
        }

        public void SetUid(Guid uid)
        {
            // Before Initialize runs, or when automata are disallowed, Patch is null and only the
            // id is stored.
            if (this.localautomaton != null)
                this.localautomaton.SetUid(uid);
            this.AutomatonId = uid;
        }

        public void Initialize(IFlareContext context, IGlobalNodeLister lister)
        {
            if (!patch.AllowAutomaton)
                return;
			// Each call replaces any earlier automaton and id.
			this.localautomaton = new AutomatonPatch(lister);
            this.AutomatonId = Guid.NewGuid();
            this.localautomaton.IsLocal = true;
            this.localautomaton.SetUid(this.AutomatonId);
            this.localautomaton.Initialize(context);
        }
    }
}
