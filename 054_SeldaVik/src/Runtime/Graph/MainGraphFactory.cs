/*
 * Builds the main graph from a fresh root patch and a fresh automaton patch, both initialized with
 * the same context.
 */
using SeldaVik.API;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Runtime;
using System;

namespace SeldaVik.Runtime.Graph
{
    public class MainGraphFactory
    {
        private readonly IFlareContext flareContext;
        private readonly IGlobalNodeLister globalNodeLister;

        /// <summary>
        /// Both dependencies are required; null throws here rather than on the first Create.
        /// </summary>
        public MainGraphFactory(IFlareContext flareContext, IGlobalNodeLister globalNodeLister)
        {
            if (flareContext == null) throw new ArgumentNullException("flareContext");
            if (globalNodeLister == null) throw new ArgumentNullException("globalNodeLister");
            this.flareContext = flareContext;
            this.globalNodeLister = globalNodeLister;
        }

        /// <summary>
        /// Each call builds a new root patch and a top-level automaton patch; the returned graph
        /// evaluates and clears both.
        /// </summary>
        public MainGraph Create()
        {
            var rootPatch = new RootPatch();
            rootPatch.Initialize(flareContext);
            var automatonPatch = new SeldaVik.Graph.Model.AutomatonPatch(globalNodeLister);
            automatonPatch.Initialize(flareContext);

            // Clearing covers both patches, the root patch first.
            Action clear = () => { rootPatch.ClearPatch(); automatonPatch.ClearPatch(); };

            // On each run the root patch is evaluated before the automaton patch.
            Action evaluateAction = () =>
            {
                rootPatch.Evaluate();
                automatonPatch.Evaluate();
            };

            return new MainGraph(rootPatch, automatonPatch, evaluateAction, clear);
        }
    }
}
