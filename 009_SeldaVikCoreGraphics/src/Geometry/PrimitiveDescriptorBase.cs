/*
 * Base for primitive descriptors: subclasses report their kind through PrimitiveType and call
 * RaisePropertyChanged, which notifies subscribers with empty event args.
 */
using SeldaVik.Core.Attributes;
using System;

namespace SeldaVik.Core.Graphics.Geometry;

public abstract class PrimitiveDescriptorBase
{
    protected void RaisePropertyChanged()
    {
        if(PropertyChanged != null)
            PropertyChanged(this, EventArgs.Empty);
    }

    public abstract string PrimitiveType { get; }
    public event EventHandler PropertyChanged;
}
