/*
 * A timed gate. A true Input opens it, setting Output true and Inverse Output false, and it closes
 * once Open Time seconds (default 1.0) pass without Input. Evaluate measures the time between
 * calls from the context clock and keeps opentime and lasttime across frames. Reset closes the
 * gate first, but a true Input in the same call reopens it.
 */
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "Gate", Category = "Animation", SystemName = "flt.automaton.gate")]
	public class GateNode : IAutomatonNodeInstance
	{
		private IAutomatonNodeContainer container;

        private bool open = false;
        private float opentime = 0;
        private float lasttime = 0;

		private GenericDataSinkPin<bool> input;
        private GenericDataSinkPin<float> time;
        private GenericDataSinkPin<bool> keepopen;
        private GenericDataSinkPin<bool> reset;
		private GenericDataSourcePin<bool> output;
        private GenericDataSourcePin<bool> invoutput;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			this.container = container;
            input = container.CreateSink<bool>("Input");
            time = container.CreateSink<float>("Open Time");
			time.SetDefault(1.0f);
            keepopen = container.CreateSink<bool>("Keep Open");
            reset = container.CreateSink<bool>("Reset");
			output = container.CreateSource<bool>("Output");
            invoutput = container.CreateSource<bool>("Inverse Output");
		}

		public void Evaluate()
		{
            float now = container.Context.CurrentTime;
            float delta = now - lasttime;
            lasttime = now;

            if (reset.Value)
            {
                open = false;

                output.Value = false;
                invoutput.Value = true;
            }

            // Input is read as a level: each true call returns before the timer advances. Keep
            // Open restarts the timer on every such call, while an already open gate without it
            // keeps its accumulated time.
            if (input.Value)
            {
                if (keepopen.Value)
                {
                    opentime = 0;
                    open = true;
                    output.Value = true;
                    invoutput.Value = false;

                }
                else if(!open)
                {
                    opentime = 0;
                    open = true;
                    output.Value = true;
                    invoutput.Value = false;
                }

                return;
            }

            // The time elapsed since the previous evaluation is added each frame.
            opentime += delta;
            // Example: with Open Time 1.0 and calls 0.25 s apart after Input falls, opentime runs
            // 0.25, 0.5, 0.75, 1.0, 1.25. Because the test is strict, the gate closes on the fifth
            // call.
            if (opentime > time.Value)
            {
                open = false;
                output.Value = false;
                invoutput.Value = true;
            }
        }

        public void Dispose()
        {
        }
    }
}
