/*
 * Smooths each bin of an incoming FFT spectrum over time, using one LinearFilter per bin. The
 * filters are driven by the context's current time and the Delay parameter. While the node is
 * disabled, the input is passed through by reference. On the first enabled evaluation, or when the
 * bin count changes, new filters are seeded with the current bins and the output for that frame is
 * a zero-filled array. After that, each filter receives the new bin as its target and is stepped
 * by the time elapsed since the previous evaluation. lasttime carries that time between calls.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Filters;
using SeldaVik.Core.States;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode(Name = "LinarFilter", Category = "FFT", SystemName = "flt.automaton.linfilterfft")]
    public class LinearFilterFFTNode : IAutomatonNodeInstance
    {
        private IAutomatonNodeContainer container;
        private INodeParameter<bool> enabled;
        private INodeParameter<float> delay;


        private GenericDataSinkPin<FFTState> input;
        private GenericDataSourcePin<FFTState> output;

        private LinearFilter[] filters;
        /// <summary>
        /// This field holds the context time of the previous evaluation, and the step interval is
        /// measured from it.
        /// </summary>
        float lasttime = 0;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            this.container = container;

            // The input pin comes from the container's PinFactory. This cast throws
            // InvalidCastException if the container does not implement
            // INodeContainer<IAutomatonPinFactory>.
            input = (GenericDataSinkPin<FFTState>)((INodeContainer<IAutomatonPinFactory>)container).PinFactory.CreateSink<FFTState>("Input");
            output = container.CreateSource<FFTState>("Output");

            enabled = container.CreateParameter<bool>("Enabled", true);
            delay = container.CreateParameter<float>("Delay", 1.0f);
        }

        public void Evaluate()
        {
            float ct = container.Context.CurrentTime;

            // Pass-through returns before lasttime is updated, so the first step after re-enabling
            // covers the whole disabled period.
            if (!enabled.Value)
            {
                output.Value = input.Value;
                return;
            }

            if (input.IsConnected)
            {
                // A connected pin with a null value leaves the output and filters as they were on
                // the previous evaluation.
                if (input.Value != null)
                {

                int size = input.Value.Data.Length;

                // Newly seeded filters are not stepped this frame, so the output keeps the zeros
                // of its fresh array until the next evaluation.
                if (output.Value == null || filters == null)
                {
                    output.Value = new FFTState();
                    output.Value.Data = new float[size];

                    filters = new LinearFilter[input.Value.Data.Length];

                    for (int i = 0; i < size; i++)
                    {
                        var filt = new LinearFilter();
                        filt.Create(ct,input.Value.Data[i],delay.Value);
                        filters[i] = filt;
                    }
                }
                else
                {
                        if (filters.Length != size)
                        {
                            output.Value = new FFTState();
                            output.Value.Data = new float[size];

                            filters = new LinearFilter[input.Value.Data.Length];

                            for (int i = 0; i < size; i++)
                            {
                                var filt = new LinearFilter();
                                filt.Create(ct, input.Value.Data[i], delay.Value);
                                filters[i] = filt;
                            }
                        }
                        else
                        {
                   
                            // After a disabled period the output still refers to the input's
                            // object. A private array is allocated here so the filter results do
                            // not overwrite the upstream node's data.
                            if (output.Value == input.Value)
                            {
                                output.Value = new FFTState();
                                output.Value.Data = new float[size];
                            }

                            for (int i = 0; i < size; i++)
                            {
                                var filt = filters[i];

                                filt.Update(ct, input.Value.Data[i], delay.Value);
                                // Example: a current time of 2.50 and a lasttime of 2.48 step each
                                // filter by 0.02.
                                filt.Step(ct - lasttime);

                                output.Value.Data[i] = filt.State.CurrentPosition;
                                
                                }
                        }
                    }
                }
            }
            else
            {
                // A disconnected input yields null but keeps the filters, so reconnecting with the
                // same bin count continues from their state.
                output.Value = null;
            }

            lasttime = container.Context.CurrentTime;
        }
        public void Dispose()
        {
         
        }
    }
}
