/*
 * Helpers that test whether a pin is one end of a link and get the opposite end; both compare pins
 * by reference.
 */
using SeldaVik.API;
using System;

namespace SeldaVik.Runtime.Graph
{
    public static class LinkExtensionMethods
    {
        public static bool Contains(this ILink link, IPin pin)
        {
            return (link.Sink == pin || link.Source == pin);
        }

        public static IPin OtherPin(this ILink link, IPin pin)
        {
            if (link.Source == pin) return link.Sink;
            if (link.Sink == pin) return link.Source;
            // Example: for a link from pin S to pin K, OtherPin(S) returns K and OtherPin(K)
            // returns S; any other pin throws.
            throw new InvalidOperationException("This pin does not belong to the link");
        }
    }

}
