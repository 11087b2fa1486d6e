/*
 * Event arguments and a handler delegate that carry a single ILink through GenericEventArgs.
 */
using SeldaVik.Core;

namespace SeldaVik.Runtime.Graph.Model
{
    public delegate void LinkEvenHandler(object sender, LinkEventArgs e);

    public class LinkEventArgs : GenericEventArgs<ILink>
    {
        public LinkEventArgs(ILink link) : base(link) { }
    }
}
