/*
 * Declares a holder that is given an object and a reflected method, and exposes that method again.
 */
using System.Reflection;

namespace SeldaVik.API
{
    public interface IMethodAssigner
    {
        void SetMethod(object objectInstance, MethodInfo methodInfo);
        MethodInfo MethodInfo { get; }
    }

}
