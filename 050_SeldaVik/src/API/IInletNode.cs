/*
 * Declares a node that is handed a sub pin factory of a chosen IPinFactory type.
 */
namespace SeldaVik.API
{
    public interface IInletNode<TPinFactory> where TPinFactory : IPinFactory
    {
        void SetSubPinFactory(TPinFactory pinfactory);
    }
}
