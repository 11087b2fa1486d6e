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

        public MainGraphFactory(IFlareContext flareContext, IGlobalNodeLister globalNodeLister)
        {
            if (flareContext == null) throw new ArgumentNullException("flareContext");
            if (globalNodeLister == null) throw new ArgumentNullException("globalNodeLister");
            this.flareContext = flareContext;
            this.globalNodeLister = globalNodeLister;
        }

        /// <summary>
        /// Each call builds a new root patch; the returned graph evaluates and clears only that
        /// patch.
        /// </summary>
        public MainGraph Create()
        {
            var rootPatch = new RootPatch();
            rootPatch.Initialize(flareContext);

            Action clear = () => { rootPatch.ClearPatch(); };

            Action evaluateAction = () =>
            {
                rootPatch.Evaluate();
            };

            return new MainGraph(rootPatch, evaluateAction, clear);
        }
    }
}
