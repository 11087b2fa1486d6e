/*
 * Attaches a PlatformTargets value to any kind of target, at most once per target.
 */
using System;
using System.Linq;


namespace SeldaVik.Runtime.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
        public class PlatformTargetAttribute:Attribute
    {
        public readonly PlatformTargets Targets;

        public PlatformTargetAttribute(PlatformTargets targets)
        {
            Targets = targets;
        }
    }
}
