/*
 * Two graph nodes convert between a Color4 and its four float channels in opposite directions. The
 * split node reads a colour sink and writes its Red, Green, Blue and Alpha components to four
 * float sources. The join node packs four float sinks into one Color4 source. Both create their
 * pins in AssignContainer, so that must run before Evaluate reads any pin.
 */
using SharpDX;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
    [AutomatonNode(Name = "RGB", Category = "Color", SubCategory = "Split", SystemName = "flt.automaton.Color.SplitRGB")]
    public class ColorRGBSplitNode : IAutomatonNodeInstance
	{
        private GenericDataSinkPin<Color4> input;
        private GenericDataSourcePin<float> r;
        private GenericDataSourcePin<float> g;
        private GenericDataSourcePin<float> b;
        private GenericDataSourcePin<float> a;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			r = container.CreateSource<float>("Red");
            g = container.CreateSource<float>("Green");
            b = container.CreateSource<float>("Blue");
            a = container.CreateSource<float>("Alpha");
            // The sink comes from the pin factory and is cast to the concrete pin type so that its
            // Value can be read directly in Evaluate.
            input = (GenericDataSinkPin<Color4>)container.PinFactory.CreateSink<Color4>("Output");
		}

		public void Evaluate()
		{
            Color4 result = this.input.Value;
            r.Value = result.Red;
            g.Value = result.Green;
            b.Value = result.Blue;
            a.Value = result.Alpha;
        }

        public void Dispose()
        {
        }
    }

    [AutomatonNode(Name = "RGB", Category = "Color", SubCategory = "Join", SystemName = "flt.automaton.Color.RGB")]
    public class ColorRGBNode : IAutomatonNodeInstance
	{
        private GenericDataSinkPin<float> r;
        private GenericDataSinkPin<float> g;
        private GenericDataSinkPin<float> b;
        private GenericDataSinkPin<float> a;
        private GenericDataSourcePin<Color4> output;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
			// Every channel defaults to 1.0, so an unconnected join yields (1,1,1,1), and wiring
			// only Red at 0.5 yields (0.5,1,1,1).
			r = container.CreateSink<float>("Red",1.0f);
            g = container.CreateSink<float>("Green", 1.0f);
            b = container.CreateSink<float>("Blue", 1.0f);
            a = container.CreateSink<float>("Alpha", 1.0f);
            output = (GenericDataSourcePin<Color4>)container.PinFactory.CreateSource<Color4>("Output");
		}

		public void Evaluate()
		{
            this.output.Value = new Color4(r.Value,g.Value,b.Value,a.Value);
        }

        public void Dispose()
        {
        }
    }
}
