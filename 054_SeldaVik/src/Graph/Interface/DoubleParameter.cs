/*
 * A double parameter with optional bounds; HasLimit stays false until SetLimit is called.
 */
namespace SeldaVik.Graph.Interface
{
    using Core;
    using Runtime.Serialization;

    public class DoubleParameter : GenericParameter<double>, ILimit<double>
    {
        public DoubleParameter(StringParameterConverter sp) : base(sp)
        {
            MinimumValue = float.MinValue;
            MaximumValue = float.MaxValue;
            HasLimit = false;
        }

        public bool HasLimit { get; private set; }

        public double MinimumValue { get; private set; }
        public double MaximumValue { get; private set; }

        public void SetLimit(double min, double max)
        {
            // Only records the bounds; the current Value is not clamped here, and min is not
            // checked against max.
            HasLimit = true;
            MinimumValue = min;
            MaximumValue = max;
        }

    }
}
