using SeldaVik.Core.Maths.Filters;
using SeldaVik.Graph.Interface;

namespace SeldaVik.Core.Presets
{
    /// <summary>
    /// The three 1€ filter settings as input pins of an automaton node, with the defaults of the
    /// library's OneEuroFilter operator. Reading Properties copies the pins' current values into
    /// the one properties object that the node's filters share.
    /// </summary>
    public class OneEuroFilterParameters
    {
        private readonly IDataSink<float> minimumCutoff;
        private readonly IDataSink<float> slopeCutoff;
        private readonly IDataSink<float> derivativeCutoff;
        private readonly OneEuroFilterProperties properties = new OneEuroFilterProperties();

        public OneEuroFilterParameters(IAutomatonNodeContainer container)
        {
            this.minimumCutoff = container.CreateSink<float>("Minimum Cutoff", this.properties.MinimumCutoff);
            this.slopeCutoff = container.CreateSink<float>("Slope Cutoff", this.properties.SlopeCutoff);
            this.derivativeCutoff = container.CreateSink<float>("Derivative Cutoff", this.properties.DerivativeCutoff);
        }

        public OneEuroFilterProperties Properties
        {
            get
            {
                this.properties.MinimumCutoff = this.minimumCutoff.Value;
                this.properties.SlopeCutoff = this.slopeCutoff.Value;
                this.properties.DerivativeCutoff = this.derivativeCutoff.Value;
                return this.properties;
            }
        }
    }
}
