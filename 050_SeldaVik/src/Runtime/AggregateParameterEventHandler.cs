/*
 * Merges the ValueChanged events of several parameters into one event. The constructor subscribes
 * to each non-null parameter, and each change is raised again with this object as sender and new
 * empty args. Dispose removes the same handlers, and it must be called to stop getting events.
 */
using System;

namespace SeldaVik.Runtime
{
    /// <summary>
    /// Class to easily aggregate parameter event handlers.
    /// </summary>
    public class AggregateParameterEventHandler : IDisposable
    {
        public event EventHandler ValueChanged;

        readonly IParameter[] parameters;

        public AggregateParameterEventHandler(params IParameter[] parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // The caller's array is kept by reference, so Dispose unsubscribes from whatever the
            // array holds at that time.
            this.parameters = parameters;

            for (int i = 0; i < this.parameters.Length; i++)
                if (this.parameters[i] != null)
                    this.parameters[i].ValueChanged += RaiseValueChanged;
        }

        void RaiseValueChanged(object sender, EventArgs args)
        {
            // The original sender and args are dropped, so subscribers learn only that some
            // parameter changed.
            if (ValueChanged != null)
                ValueChanged(this, new EventArgs());
        }

        public void Dispose()
        {
           for (int i = 0; i < parameters.Length; i++)
                if (parameters[i] != null)
                    parameters[i].ValueChanged -= RaiseValueChanged;
        }
    }
}
