/*
 * Declares a factory that maps a graph node to a name-producing function.
 */
using System;
using SeldaVik.Runtime.Graph;
namespace SeldaVik.Runtime.Timeliner
{
    public interface ITrackNameFactory
    {
        Func<string> GetName(INode node);
    }

}
