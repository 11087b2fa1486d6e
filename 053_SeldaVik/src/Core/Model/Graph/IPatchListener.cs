/*
 * Declares callbacks for a patch's node and link additions and removals, each receiving the
 * command source; IPatch.RegisterListener attaches them.
 */
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Core.Model.Graph
{
    public interface IPatchListener
    {
        #region IPatch events

        void NodeAdded(object commandSource, INode node);
        void NodeRemoved(object commandSource, INode node);

        void LinkAdded(object commandSource, ILink link);
        void LinkRemoved(object commandSource, ILink link);
        #endregion
    }

}
