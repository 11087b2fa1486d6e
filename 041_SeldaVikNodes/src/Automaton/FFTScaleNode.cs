/*
 * Reshapes every bin of an incoming FFT spectrum as value raised to Power, then multiplied by
 * Scale. Power is limited to zero or above. The output FFTState is kept and overwritten across
 * evaluations, is recreated when the bin count differs from the input, and is null whenever the
 * input is null.
 */
using SeldaVik.Core;
using SeldaVik.Core.States;

namespace SeldaVik.Nodes.Automaton
{
    using API;
    using Graph.Interface;

    [AutomatonNode(Name = "Scale", Category = "FFT", SystemName = "flt.automaton.bass.fftscale")]
    public class FFTScaleNode : IAutomatonNodeInstance
    {

        private GenericDataSinkPin<FFTState> fftin;
        private GenericDataSourcePin<FFTState> fftout;

        private INodeParameter<float> pscale;
        private INodeParameter<float> ppower;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            fftin = container.CreateSink<FFTState>("fft");
            fftout = container.CreateSource<FFTState>("fft out" );

            pscale = container.CreateParameter<float>("Scale", 1);
            ppower = container.CreateParameter<float>("Power", 1).SetLimit(0, float.MaxValue);

        }

        public void Evaluate()
        {
            if(fftin.Value == null)
            {
                fftout.Value = null;
            }
            else
            {
                // Changing spectrum sizes force a fresh buffer, because the loop writes every
                // input index into the output array.
                if(fftout.Value != null)
                {
                    if(fftout.Value.Data.Length != fftin.Value.Data.Length)
                    {
                        fftout.Value = null;
                    }
                }

                if(fftout.Value == null)
                {
                    fftout.Value = new FFTState();
                    fftout.Value.Data = new float[fftin.Value.Data.Length];
                }

                FFTState output = fftout.Value;
                FFTState input = fftin.Value;

                for (int i = 0; i < fftin.Value.Data.Length; i++)
                {
                    float val = input.Data[i];
                    // Example: val 0.5, Power 2 and Scale 4 give 0.25 here and 1.0 after scaling.
                    // Power 0 turns every bin into 1, including bins of 0. A negative bin with a
                    // fractional power gives NaN.
                    val = (float)System.Math.Pow(val,ppower.Value);
                    val *= pscale.Value;

                    output.Data[i] = val;
                    
                }




            }
        }


        public void Dispose()
        {

        }
    }


}
