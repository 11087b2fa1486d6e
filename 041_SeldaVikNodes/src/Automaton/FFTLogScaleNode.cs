/*
 * Converts each bin of an incoming FFT spectrum to a normalized decibel value: it takes
 * 10·ln(val), clamps the result at -96 and divides by -96. The output FFTState is kept between
 * evaluations and its array is overwritten in place. It is rebuilt when the bin count changes and
 * set to null when there is no input spectrum.
 */
using SeldaVik.Core;
using SeldaVik.Core.States;

namespace SeldaVik.Nodes.Automaton
{
    using API;
    using Graph.Interface;
    using System;

    [AutomatonNode(Name = "LogScale", Category = "FFT", SystemName = "flt.automaton.bass.fftlogscale")]
    public class FFTLogScaleNode : IAutomatonNodeInstance
    {

        private GenericDataSinkPin<FFTState> fftin;
        private GenericDataSourcePin<FFTState> fftout;


        private INodeParameter<float> pscale;
        private INodeParameter<float> ppower;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            fftin = container.CreateSink<FFTState>("fft");
            fftout = container.CreateSource<FFTState>("fft out");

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
                // A buffer left over with a different bin count is dropped here, so the block
                // below allocates one of the new size.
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

                    // Math.Log is the natural logarithm. A bin of 0 gives negative infinity, which
                    // the clamp turns into -96.
                    float db = 10.0f * Convert.ToSingle(Math.Log(val));
                    float mindb = -96.0f;
                    if (db < mindb) db = mindb;

                    // Trace: val 1 gives db 0 and output 0. Val ≈0.0082 gives db -48 and output
                    // 0.5. Any clamped bin gives 1, and values above 1 give negative output.
                    output.Data[i] = db / mindb;

                }





            }
        }


        public void Dispose()
        {

        }
    }


}
