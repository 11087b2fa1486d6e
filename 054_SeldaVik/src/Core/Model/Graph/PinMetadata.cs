/*
 * A mutable set of optional settings for a pin. Each field starts unset (false or null) until a
 * caller fills it.
 */
using SeldaVik.Core.Engine.Nodes;

namespace SeldaVik.Core.Model.Graph
{
    public class PinMetadata
    {
        public bool DesignTime = false;
        public object DefaultValue = null;
        public SeldaVik.Runtime.IStringType StringType = null;
        public SeldaVik.Runtime.IBoolBehaviour BoolBehaviour = null;
        public object Limit = null;
    }
}
