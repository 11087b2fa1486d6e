/*
 * Rotates the bins of an incoming FFT spectrum by a fraction of its length, which is read from the
 * Phase input. Output bin i takes input bin i plus the shift, wrapping past the end. The output
 * FFTState is reused, is reallocated when the bin count changes, and is null when the input is
 * null.
 */
using SeldaVik.Core;
using SeldaVik.Core.States;

namespace SeldaVik.Nodes.Automaton
{
    using API;
    using Graph.Interface;
    using System;

    [AutomatonNode(Name = "Phase", Category = "FFT", SystemName = "flt.automaton.bass.fftphase")]
    public class FFTPhaseNode : IAutomatonNodeInstance
    {

        private GenericDataSinkPin<FFTState> fftin;
        private GenericDataSourcePin<FFTState> fftout;


        private GenericDataSinkPin<float> phase;



        public void AssignContainer(IAutomatonNodeContainer container)
        {
            fftin = container.CreateSink<FFTState>("fft");
            fftout = container.CreateSource<FFTState>("fft out" );
            phase = container.CreateSink<float>("Phase",0.0f);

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
                    // A length mismatch discards the previous buffer, so the rotation always
                    // writes into an array that matches the input.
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

                // Phase is read as a fraction of the spectrum length: 512 bins and a phase of 0.25
                // give a shift of 128.
                float wphase = phase.Value * input.Data.Length;
                // Convert.ToInt32 rounds to the nearest integer and throws OverflowException
                // outside the int range. Math.Abs makes a phase of -0.25 shift the same way as
                // 0.25.
                int wphasei = Convert.ToInt32(wphase); wphasei = Math.Abs(wphasei);
                for (int i = 0; i < fftin.Value.Data.Length; i++)
                {
                    // The modulo wraps both the index and shifts of one full length or more. With
                    // 512 bins and a shift of 128, output[400] takes input[16].
                    float val = input.Data[(i + wphasei) % input.Data.Length];
                    output.Data[i] = val;

                }

               



            }
        }


        public void Dispose()
        {

        }
    }


}
