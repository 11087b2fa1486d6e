/*
 * Root node that stores the DurationServer passed to its constructor and the container it is
 * assigned. It creates no pins or parameters, and its Evaluate and Dispose do no work.
 */
using System;

using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.Model.Timeliner;

using SeldaVik.Scripting;

namespace SeldaVik.Nodes.RootPatch
{
    [RootPatchNodeAttribute(Name = "DurationServer", Category = "System", Unique = false, SystemName = "flt.root.durationserver")]
    public class DurationNode : IRootNodeInstance
    {
        private IRootNodeContainer container;
        private readonly DurationServer duration;

        public DurationNode(DurationServer duration)
        {
            this.duration = duration;
        }

        #region INodeInstance implementation

        public void Evaluate()
        {
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
        }

        #endregion

        #region IDisposable implementation

        public void Dispose()
        {
        }

        #endregion
    }

}
