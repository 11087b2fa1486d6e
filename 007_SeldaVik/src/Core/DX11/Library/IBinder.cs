/*
 * Declares a single parameterless Bind operation for implementers.
 */
namespace SeldaVik.Core.DX11.Library
{
    public interface IBinder
    {
        void Bind();
    }
}
