/*
 * A float parameter with optional bounds, starting at the full float range with HasLimit false.
 */
namespace SeldaVik.Graph.Interface
{
    using Core;
    using Runtime.Serialization;

    public class FloatParameter : GenericParameter<float>, ILimit<float>
    {
        public FloatParameter(StringParameterConverter sp) : base(sp)
        {
            MinimumValue = float.MinValue;
            MaximumValue = float.MaxValue;
            HasLimit = false;
        }

        public bool HasLimit { get; private set; }

        public float MinimumValue { get; private set; }
        public float MaximumValue { get; private set; }

        public void SetLimit(float min, float max)
        {
            // Records the bounds only; an existing Value is left as it is.
            HasLimit = true;
            MinimumValue = min;
            MaximumValue = max;
        }

    }
}
