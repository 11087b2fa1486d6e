/*
 * A random walk on a Vector2. Each evaluation with Apply true moves Output along one axis by a
 * random fraction of Width, and Reset returns it to zero.
 */
using System;
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "Stepper2", Category = "Animation", SystemName = "flt.automaton.stepper")]
	public class StepperNode : IAutomatonNodeInstance
	{
        private Random r = new Random();

        private GenericDataSinkPin<bool> reset;
        private GenericDataSinkPin<bool> apply;
        private GenericDataSinkPin<Vector2> width;
		private GenericDataSourcePin<Vector2> output;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			reset = container.CreateSink<bool>("Reset");
            apply = container.CreateSink<bool>("Apply");
            width = container.CreateSink<Vector2>("Width");
			output = container.CreateSource<Vector2>("Output");
		}

		public void Evaluate()
		{
            // The early return means Apply is ignored in a call where Reset is true.
            if(reset.Value)
            {
                output.Value = Vector2.Zero;
                return;
            }

            if(apply.Value)
            {
                int pl = r.Next();
                float val = SharpDX.RandomUtil.NextFloat(r,-1,1);
                // The parity of a random integer picks the axis, and the step is val times the
                // matching Width component. For Width (2,4) and val 0.5, an even draw adds (1,0)
                // and an odd draw adds (0,2).
                if ((pl % 2) == 0)
                {
                    output.Value += new Vector2(val * width.Value.X, 0);
                }
                else
                {
                    output.Value += new Vector2(0, val * width.Value.Y);
                }
            }

        }

        public void Dispose()
        {
        }
    }
}
