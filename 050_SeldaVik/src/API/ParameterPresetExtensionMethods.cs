using SeldaVik.Core.Reflection;
using SeldaVik.Runtime;

namespace SeldaVik.API
{
    /// <summary>
    /// Provides a few standardized parameter presets which automate parameter creation.
    /// </summary>
    public static class ParameterPresetExtensionMethods
    {
        /// <summary>
        /// Adds an enable/disable toggle-parameter
        /// </summary>
        /// <param name="container">The node container which has to contain the parameter</param>
        /// <param name="defaultvalue">The default value at instantiation (true)</param>        
        public static INodeParameter<bool> PresetEnabledToggle(this INodeContainer container, bool defaultvalue = true)
        {
            // Creates a parameter named "Enabled", which defaults to true.
            return container.CreateParameter<bool>("Enabled", defaultvalue);
        }
    }
}
