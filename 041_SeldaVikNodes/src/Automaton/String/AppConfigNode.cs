/*
 * Looks up a string in the application's appSettings by the Key parameter and publishes it on
 * Output, falling back to Default Value when the key is absent or the lookup throws. The lookup
 * runs only from the two parameters' change events, never from Evaluate.
 */
using SeldaVik.API;
using SeldaVik.Graph.Interface;
using System;
using System.Configuration;

namespace SeldaVik.Nodes.Automaton.String
{
    [AutomatonNode(Name = "AppConfig", Category = "System", SystemName = "flt.automaton.appconfigstring")]
    public class AppConfigNode : IAutomatonNodeInstance
    {
        private INodeParameter<string> key;
        private INodeParameter<string> defaultvalue;
        private Core.IDataSource<string> output;

        public void AssignContainer(IAutomatonNodeContainer container)
        {
            key = container.CreateParameter("Key", "");
            defaultvalue = container.CreateParameter("Default Value", "default");
            key.ValueChanged += key_ValueChanged;
            defaultvalue.ValueChanged += key_ValueChanged;
            this.output = container.CreateSource<string>("Output", 0);
        }

        private void key_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                var val = ConfigurationManager.AppSettings[key.Value];
                // AppSettings yields null for a missing key, so Key "foo" with no such entry
                // publishes Default Value.
                output.Value = val ?? defaultvalue.Value;
            }
            catch
            {
                output.Value = defaultvalue.Value;
            }
        }

        public void Evaluate()
        {
        }
    }
}
