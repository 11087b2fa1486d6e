/*
 * A one-dimensional random walk. Each evaluation with Apply true adds a random value between -1
 * and 1, scaled by Width, to the float Output, and Reset sets Output back to 0.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "Stepper1", Category = "Animation", SystemName = "flt.automaton.stepper1")]
	public class StepperNode1 : IAutomatonNodeInstance
	{
        private Random r = new Random();

        private GenericDataSinkPin<bool> reset;
        private GenericDataSinkPin<bool> apply;
        private GenericDataSinkPin<float> width;
		private GenericDataSourcePin<float> output;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			reset = container.CreateSink<bool>("Reset");
            apply = container.CreateSink<bool>("Apply");
            width = container.CreateSink<float>("Width");
			output = container.CreateSource<float>("Output");
		}

		public void Evaluate()
		{
            // Reset returns before Apply is read, so a call with both true only zeroes the output.
            if(reset.Value)
            {
                output.Value = 0;
                return;
            }

            if(apply.Value)
            {
                float val = SharpDX.RandomUtil.NextFloat(r,-1,1);
                // Example: with Width 3, a draw of -0.5 moves Output from 1.0 to -0.5.
                output.Value += val * width.Value;
            }

        }

        public void Dispose()
        {
        }
    }
}
