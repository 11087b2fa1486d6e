namespace SeldaVik.Runtime.Graph
{
    public static class PatchUtilities
    {
        /// <summary>
        /// Test to see if there's a circular link between the pins.
        /// </summary>
        /// <param name="pin1"></param>
        /// <param name="pin2"></param>
        /// <returns>True, if there is no circular dependency. False, otherwise.</returns>
        public static bool TestCircularDependency(IPin pin1, IPin pin2)
        {
            // If pin1 is an input, pin2's node would feed pin1's node. A loop results if pin2's
            // node already sits downstream of pin1's node.
            if (pin1.Direction == PinDirection.Sink)
            {
                // Because a node counts as downstream of itself, pins on the same node also fail
                // here.
                if (pin1.ParentNode.IsUpward(pin2.ParentNode)) return false;
            }
            else
            {
                // If pin1 is an output, a loop results when pin2's node is already upstream of
                // pin1's node.
                if (pin1.ParentNode.IsDownward(pin2.ParentNode)) return false;
            }

            return true;
        }

        /// <summary>
        /// Test if two pins are "connectable"
        /// This method tests if both pins allow the connection to each other.
        /// </summary>
        /// <param name="pin1"></param>
        /// <param name="pin2"></param>
        /// <returns></returns>
        public static bool CanCreate(IPin pin1, IPin pin2, bool replace)
        {
            // don't accept the same node
            if (pin1.ParentNode.Id == pin2.ParentNode.Id) return false;

            // Both pins must accept the connection; either one can veto it.
            return pin1.AllowConnect(pin2, replace) && pin2.AllowConnect(pin1, replace);
        }

        /// <summary>
        /// Runs the loop test before the pins' own checks and never allows replacing existing
        /// links.
        /// </summary>
        public static bool CanCreateNonCircular(IPin pin1, IPin pin2)
        {
            // don't accept pins that depend on each
            if (!TestCircularDependency(pin1, pin2)) return false;

            // Replace is false, so pins that only accept the link by replacing one are rejected.
            return CanCreate(pin1, pin2, false);
        }
    }
}
