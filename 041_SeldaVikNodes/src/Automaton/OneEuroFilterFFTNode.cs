using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Core.Presets;
using SeldaVik.Core.States;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;
using System.ComponentModel;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "OneEuro", Category = "FFT", SystemName = "flt.automaton.oneeurofilterfft")]
	public class OneEuroFilterFFTNode : IAutomatonNodeInstance
	{
		IAutomatonNodeContainer container;

        GenericDataSinkPin<bool> reset;
        GenericDataSinkPin<float> rate;
        OneEuroFilterParameters filterParams;

        GenericDataSinkPin<FFTState> input;
        GenericDataSourcePin<FFTState> output;

        private OneEuroFilter[] filter = null;
        private float lasttime = 0;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;
            input = container.CreateSink<FFTState>("Input");
            reset = container.CreateSink<bool>("Reset");
            filterParams = new OneEuroFilterParameters(container);
            rate = container.CreateSink<float>("Rate",1.0f);

            output = container.CreateSource<FFTState>("Output");
		}

		public void Evaluate()
		{
            if (!input.IsConnected)
                return;

            float currentTime = container.Context.CurrentTime;

            float timedelta = currentTime - lasttime;
            // A zero gap means no time has passed, so the previous output is kept.
            if (timedelta == 0)
                return;
            // Reciprocal of the frame gap, used as the filter's sample rate.
            float count = 1.0f / timedelta;

            try
            {
                // Filters are rebuilt on the first run, on Reset or when the input length changes,
                // one per band of the current input length.
                if (filter == null || reset.Value || filter.Length != input.Value.Data.Length)
                {

                    // The output array is resized whenever its length differs from the input.
                    if (output.Value == null)
                    {
                        output.Value = new FFTState();
                        output.Value.Data = new float[input.Value.Data.Length];
                    }
                    else if (output.Value.Data == null || output.Value.Data.Length != input.Value.Data.Length)
                    {
                        output.Value.Data = new float[input.Value.Data.Length];
                    }

                    filter = new OneEuroFilter[input.Value.Data.Length];

                    for (int i = 0; i < input.Value.Data.Length; ++i)
                        filter[i] = new OneEuroFilter(filterParams.Properties);
                }

                var inputdata = input.Value.Data;
                var outputdata = output.Value.Data;
                for (int i = 0; i < input.Value.Data.Length; ++i)
                {
                    // Rate scales the effective sample rate; 2.0 makes each band respond as if
                    // frames came twice as often.
                    outputdata[i] = filter[i].Filter(inputdata[i], count * rate.Value);
                }
                // Only advanced after a frame that completes, so a failed frame leaves the next
                // gap measured from the last good one.
                lasttime = container.Context.CurrentTime;
            }
            catch { }
        }

        public void Dispose()
        {

        }
    }
}
