/*
 * Maps a preset colour choice and a blink flag to one integer output code.
 */
using SeldaVik.Graph.Model;
using SeldaVik.Graph.Interface;
using System.Xml.Serialization;

namespace SeldaVik.Nodes.Automaton
{
	[AutomatonNode(Name = "GridColor", Category = "APC", SystemName = "flt.automaton.midi.apcgridcolor")]
	public class GridColorNode : IAutomatonNodeInstance
	{
        enum PresetColor
        {
            None,
            Green,
            Red,
            Orange
        }

        GenericDataSinkPin<bool> blink;
        GenericDataSinkPin<PresetColor> preset;

        GenericDataSourcePin<int> output;

		public void AssignContainer(IAutomatonNodeContainer container)
		{
            // Colour defaults to None and Blink to false, so an unconnected node outputs 0.
            preset = container.CreateSink<PresetColor>("Color",PresetColor.None);
            blink = container.CreateSink<bool>("Blink",false);
            output = (GenericDataSourcePin<int>)container.PinFactory.CreateSource<int>("Output");
		}

		public void Evaluate()
		{
            // None matches no case, so val stays 0.
            int val = 0;
            switch (this.preset.Value)
            {
                case PresetColor.Green:
                    val = 1;
                    break;

                case PresetColor.Red:
                    val = 3;
                    break;

                case PresetColor.Orange:
                    val = 5;
                    break;
            }
            // Blink adds one only when a colour is chosen: Green gives 1 or 2, Red 3 or 4 and
            // Orange 5 or 6, while None stays 0 whether or not Blink is set.
            if(val > 0)
            {
                if(this.blink.Value)
                    val = val + 1;
            }
            this.output.Value = val;
        }

        public void Dispose()
        {
        }
    }
}
