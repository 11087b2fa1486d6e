/*
 * Supplies a track-name callback for a node.
 */
namespace SeldaVik.Runtime.Timeliner
{
    using System;
    using SeldaVik.Runtime.Graph;

    public class DefaultTrackNameFactory : ITrackNameFactory
    {
        public Func<string> GetName(INode node)
        {
            // The lambda reads node.Name on each call, so a renamed node gives the track its new
            // name.
            return () => node.Name;
        }
    }
}
