/*
 * A bool parameter that starts true with Bang behaviour and can fire its change event on demand.
 */
using SeldaVik.Core;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Serialization;

namespace SeldaVik.Graph.Interface
{
    public class BoolParameter : GenericParameter<bool>, IBoolBehaviour
    {
        public BoolBehaviour Behaviour { get; private set; }

        public BoolParameter(StringParameterConverter sp) : base(sp)
        {
            this.Value = true;
            Behaviour = BoolBehaviour.Bang;
        }

        public void SetBehaviour(BoolBehaviour boolType)
        {
            this.Behaviour = boolType;
        }


        public void RaiseBang()
        {
            // Fires even when the value is unchanged, which the Value setter would not do.
            RaiseValueChanged();
        }
    }
}
