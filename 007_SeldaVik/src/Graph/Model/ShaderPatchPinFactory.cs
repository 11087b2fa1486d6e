/*
 * Creates the generic data pins used by shader nodes and finds inputs by their pin instance.
 */
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Model
{
    public class ShaderPatchPinFactory : DynamicPinFactory, IShaderPatchPinFactory
    {
        public GenericDataSourcePin<T> CreateGenericSourcePin<T>(string name)
        {
            // Source and sink pins are created the same way except for direction, passing 0 and
            // true to CreatePin.
            return this.CreatePin<GenericDataSourcePin<T>>(name,
                PinDirection.Source, 0, true);
        }

        public GenericDataSinkPin<T> CreateGenericSinkPin<T>(string name)
        {
            return this.CreatePin<GenericDataSinkPin<T>>(name,
                PinDirection.Sink, 0, true);
        }

        public IDataPinInstance FindInput(IDataPinInstance pin)
        {
            // Returns the Instance of the input DataPin that wraps the given pin, or null when no
            // input does.
            DataPin result = this.inputs.OfType<DataPin>().Where(dp => dp.Instance == pin).FirstOrDefault();
            if (result != null)
            {
                return result.Instance;
            }
            else
            {
                return null;
            }
        }
    }
}
