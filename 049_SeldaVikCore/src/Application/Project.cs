/*
 * Holds one project's shared pieces: the main graph, the context, the global control layout, the
 * timeline and clip managers, and the project path. The graph is built by the factory at
 * construction and rebuilt by CreatePatch; objects that captured the old graph or its root patch
 * keep pointing at it. Setting ProjectPath raises OnPathChanged, which consumers such as the file
 * system provider use to rebuild their state.
 */
using System;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;

namespace SeldaVik.Core.Application
{
    public class Project
    {
        private readonly MainGraphFactory mainGraphFactory;
        private readonly TimelineManagerBase timeline;
        private readonly ClipManagerBase clips;

        private readonly GlobalControlLayout globalLayout;
        private readonly IFlareContext applicationContext;

        private MainGraph mainGraph;
        public MainGraph MainGraph { get { return mainGraph; } }

        public IFlareContext Context { get { return applicationContext; } }
        public GlobalControlLayout GlobalLayout { get { return globalLayout; } }

        public TimelineManagerBase Timeline { get { return timeline; } }
        public ClipManagerBase Clips { get { return clips; } }

        /// <summary>
        /// Only the constructor sets it, to the temp folder.
        /// </summary>
        private string currentProjectPath = "";
        public string CurrentProjectPath { get { return currentProjectPath; } }
        private string projectpath = "";

        public event EventHandler OnPathChanged;
        public string ProjectPath
        {
            get
            {
                return projectpath;
            }

            set
            {
                projectpath = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPathChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Project(
            GlobalControlLayout globalLayout,
            IFlareContext applicationContext,
            MainGraphFactory mainGraphFactory,
            TimelineManagerBase tm,
            ClipManagerBase cm)
        {
            this.globalLayout = globalLayout;
            this.applicationContext = applicationContext;
            this.mainGraphFactory = mainGraphFactory;
            this.timeline = tm;
            this.clips = cm;

            currentProjectPath = System.IO.Path.GetTempPath();

            // No handler can be attached yet during construction, so this raise reaches nobody;
            // subscribers must read ProjectPath themselves when they attach.
            ProjectPath = System.IO.Path.GetTempPath();

            // The graph is created here; only CreatePatch replaces it.
            mainGraph = mainGraphFactory.Create();
        }

        /// <summary>
        /// Replaces the main graph with a fresh one, for a host that sets shared services first.
        /// </summary>
        public void CreatePatch()
        {
            mainGraph = mainGraphFactory.Create();
        }
    }
}
