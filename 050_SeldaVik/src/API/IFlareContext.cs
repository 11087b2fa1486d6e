using System;
using SeldaVik.Runtime;
using SeldaVik.Core;
using SharpDX;

namespace SeldaVik.API
{
    /// <summary>
    /// This interface holds all the publicly available services and data stores accessible to a node. 
    /// </summary>
    public interface IFlareContext
    {
        AppMode AppMode { get; }

        /// <summary>
        /// This client's index in a display cluster (0 when it plays alone); layouts pick its part
        /// of the scene by it.
        /// </summary>
        int ClientID { get; }

        /// <summary>
        /// The transform of this client's part of the layout (identity when it plays alone).
        /// </summary>
        Matrix LayoutTransform { get; }
        UIQuality Quality { get; }

        /// <summary>
        /// Time is settable; see IsTimeExternallyControlled for when the setter does not advance
        /// it.
        /// </summary>
        TimeSpan Time { get; set; }
        TimeSpan Elapsed { get; }
        float CurrentTime { get; set; }

        ILogger LogConsole { get; }

        /// <summary>
        /// Disables Context.Time setter incrementing the internal time value of this context. Useful when the external systemits not exclusively patch related 
        /// and needs to control the context time.
        /// </summary>
        bool IsTimeExternallyControlled { get; set; }

        /// <summary>
        /// Frame lifecycle events, plus a queue for actions to run when the frame ends.
        /// </summary>
        event EventHandler OnBeginFrame;
        event EventHandler OnEndEvaluate;
        event EventHandler OnTimeSet;
        event EventHandler OnEndFrame;
        void RegisterEndFrameAction(Action action);
    }
}
