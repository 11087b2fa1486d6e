/*
 * An int parameter with optional bounds, initially int.MinValue to int.MaxValue with HasLimit
 * false.
 */
namespace SeldaVik.Graph.Interface
{
    using Core;
    using Runtime.Serialization;

    public class IntParameter : GenericParameter<int>, ILimit<int>
    {
        public IntParameter(StringParameterConverter sp) : base(sp)
        {
            MinimumValue = int.MinValue;
            MaximumValue = int.MaxValue;
            HasLimit = false;
        }

        public int MinimumValue { get; private set; }

        public int MaximumValue { get; private set; }

        public bool HasLimit { get; private set; }

        public void SetLimit(int minvalue, int maxvalue)
        {
            // Turns the limit on and records the bounds without clamping the current Value.
            HasLimit = true;
            MinimumValue = minvalue; MaximumValue = maxvalue;
        }
    }
}
