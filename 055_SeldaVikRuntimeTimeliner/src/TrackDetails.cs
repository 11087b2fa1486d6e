/*
 * Holds a track's detail panel layout, whether it is shown and its height, and raises
 * DetailsLayoutChanged when either value actually changes.
 */
using System;

namespace SeldaVik.Runtime.Timeliner
{
    public sealed class TrackDetails
    {
        bool showDetails;
        int detailsHeight;

        public event EventHandler DetailsLayoutChanged;

        public bool ShowDetails
        {
            get { return showDetails; }
            set
            {
                // ShowDetails and DetailsHeight both raise DetailsLayoutChanged.
                if (showDetails != value)
                {
                    showDetails = value;
                    RaiseDetailsLayoutChanged();
                }
            }
        }

        public int DetailsHeight
        {
            get { return detailsHeight; }
            set
            {
                // Assigning the current height again raises nothing.
                if (detailsHeight != value)
                {
                    detailsHeight = value;
                    RaiseDetailsLayoutChanged();
                }
            }
        }

        void RaiseDetailsLayoutChanged()
        {
            // Each raise passes this instance as sender and a new EventArgs.
            if (DetailsLayoutChanged != null) DetailsLayoutChanged(this, new EventArgs());
        }

    }
}
