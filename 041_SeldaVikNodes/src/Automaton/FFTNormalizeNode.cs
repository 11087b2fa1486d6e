/*
 * Stretches an incoming FFT spectrum so its smallest bin maps to 0 and its largest to 1. A first
 * pass finds the extremes and a second pass maps every bin through ValueMap.MapClamp. The output
 * FFTState is reused between evaluations, is reallocated when the input bin count changes, and
 * becomes null when no input is present.
 */
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.States;

namespace SeldaVik.Nodes.Automaton
{
    using API;
    using Graph.Interface;

    [AutomatonNode(Name = "Normalize", Category = "FFT", SystemName = "flt.automaton.bass.fftnormalize")]
    public class FFTNormalizeNode : IAutomatonNodeInstance
    {

        private GenericDataSinkPin<FFTState> fftin;
        private GenericDataSourcePin<FFTState> fftout;




        public void AssignContainer(IAutomatonNodeContainer container)
        {
            fftin = container.CreateSink<FFTState>("fft");
            fftout = container.CreateSource<FFTState>("fft out" );
            

        }

        public void Evaluate()
        {
            if(fftin.Value == null)
            {
                fftout.Value = null;
            }
            else
            {
                if(fftout.Value != null)
                {
                    // If the bin count changed since the last evaluation, the old buffer is
                    // discarded so that a correctly sized one is allocated below.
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

                // The extremes start at opposite ends so the first bin replaces both.
                // float.MinValue is the most negative finite float. With an empty array neither
                // loop runs, and the output stays empty.
                float minval = float.MaxValue, maxval = float.MinValue;

                for (int i = 0; i < fftin.Value.Data.Length; i++)
                {
                    float val = input.Data[i]; 

                    minval = val < minval ? val : minval;
                    maxval = val > maxval ? val : maxval;

                }

                for (int i = 0; i < fftin.Value.Data.Length; i++)
                {
                    // Each bin is passed with the measured range minval..maxval as its source
                    // range and 0..1 as its target range.
                    output.Data[i] = ValueMap.MapClamp(input.Data[i], minval, maxval, 0, 1);
                    
                }




            }
        }


        public void Dispose()
        {

        }
    }


}
