/*
 * Measures patch evaluation time in milliseconds. SubPatchTimingNode lets the user pick one
 * subpatch of the main graph by id and subscribes to that patch's BeginEvaluate and EndEvaluate
 * events. It restarts a stopwatch on the first event and publishes the elapsed time on the Time
 * output on the second. PatchTimingNode holds the same kind of begin/end handler pairs for root
 * and automaton timing, each pair with its own stopwatch and output.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Core.Serialization;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;
using System;
using System.Diagnostics;

namespace SeldaVik.Nodes.Automaton.String
{
    [AutomatonNode(Name = "SubPatchTiming", Category = "System", SystemName = "flt.automaton.subpatchtiming")]
    public class SubPatchTimingNode : IAutomatonNodeInstance, IDisposable
    {
        IAutomatonNodeContainer container;
        INodeParameter<string> id;
        IDataSource<float> EvalTime;
        private readonly Project project;
        private AbstractPatch current;

        /// <summary>
        /// Builds the choices for the Patch parameter as (id string, title) pairs, one per
        /// subpatch, taking the title from the main graph node with the same Id.
        /// </summary>
        Tuple<string, string>[] GetPatchKeys()
        {
            var p = project.MainGraph.SubPatches;
            Tuple<string, string>[] tl = new Tuple<string, string>[p.Count];

            for(int i=0;i<p.Count;i++)
            {
                tl[i] = new Tuple<string, string>(p[i].Id.ToString(), project.MainGraph.FindNode(p[i].Id).Title);

            }

            return tl;
            

        }

        /// <summary>
        /// Shared by the begin and end handlers; the published time runs from the last Restart to
        /// the end event.
        /// </summary>
        Stopwatch swRoot = Stopwatch.StartNew();

        public SubPatchTimingNode(Project project)
        {
            this.project = project;
        }

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            EvalTime = container.CreateSource<float>("Time", 0);
            // The choices are supplied as a delegate rather than as a computed array, so each call
            // can rebuild them from the current subpatches.
            id = container.CreateParameter("Patch", "").SetAsKeyedChoice(()=>GetPatchKeys());
            id.ValueChanged += Id_ValueChanged;
        }

        private void Id_ValueChanged(object sender, EventArgs e)
        {
            // Detaching first stops the previously chosen patch from still driving the stopwatch
            // after the selection changes.
            Detach();

            try
            {
                // A malformed id throws in the Guid constructor and a patch that is not an
                // AbstractPatch throws in the cast; both are swallowed, which leaves current null
                // and the node unattached.
                current = (AbstractPatch)project.MainGraph.FindPatch(new Guid(id.Value));

                current.BeginEvaluate += Automaton_BeginEvaluate;
                current.EndEvaluate += Automaton_EndEvaluate;
            }
            catch
            {
            }
        }

        private void Detach()
        {
            if (current != null)
            {
                current.BeginEvaluate -= Automaton_BeginEvaluate;
                current.EndEvaluate -= Automaton_EndEvaluate;
            }

            current = null;
        }

        private void Automaton_BeginEvaluate(object sender, EventArgs e)
        {
            swRoot.Restart();
        }

        private void Automaton_EndEvaluate(object sender, EventArgs e)
        {
            // For example, an EndEvaluate that arrives 2.5 ms after BeginEvaluate publishes 2.5.
            EvalTime.Value = (float)swRoot.Elapsed.TotalMilliseconds;
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
            Detach();
        }
    }

    [AutomatonNode(Name = "MainPatchTiming", Category = "System", SystemName = "flt.automaton.mainpatchtiming")]
    public class PatchTimingNode : IAutomatonNodeInstance, IDisposable
    {
        IAutomatonNodeContainer container;
        IDataSource<float> rootEvalTime;
        IDataSource<float> autoEvalTime;
        private readonly Project project;

        public PatchTimingNode(Project project)
        {
            this.project = project;
        }

        /// <summary>
        /// Separate stopwatches let root and automaton timings overlap without one Restart
        /// resetting the other.
        /// </summary>
        Stopwatch swRoot = Stopwatch.StartNew();
        Stopwatch swAuto = Stopwatch.StartNew();

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;
            rootEvalTime = container.CreateSource<float>("Root Time", 0);

            autoEvalTime = container.CreateSource<float>("Automaton Time", 0);
        }

        private void Automaton_BeginEvaluate(object sender, EventArgs e)
        {
            swAuto.Restart();
        }

        private void Automaton_EndEvaluate(object sender, EventArgs e)
        {
            autoEvalTime.Value = (float)swAuto.Elapsed.TotalMilliseconds;
        }

        private void Root_BeginEvaluate(object sender, EventArgs e)
        {
            swRoot.Restart();
        }

        private void Root_EndEvaluate(object sender, EventArgs e)
        {
            rootEvalTime.Value = (float)swRoot.Elapsed.TotalMilliseconds;
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
        }
    }
}
