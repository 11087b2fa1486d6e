using System;

namespace SeldaVik.Runtime
{
    public static class ParameterUtilities
    {
        /// <summary>
        /// Adds an event delegate for the value changed event of the given parameters.
        /// All parameters share the same event delegate.
        /// </summary>
        /// <param name="eventAction">The delegate function</param>
        /// <param name="parameters">An arbitrary number of parameters</param>
        public static void AttachChangedDelegate(Action<object, EventArgs> eventAction, params IParameter[] parameters)
        {
            for (int i = 0; i < parameters.Length;i++)
            {
                // Each parameter gets its own wrapper lambda, so the handler cannot be detached
                // later by passing eventAction. A parameter listed twice fires twice.
                parameters[i].ValueChanged += (object sender, EventArgs args) => eventAction(sender, args);
            }
        }
    }
}
