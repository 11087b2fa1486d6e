/*
 * Maps system, pin and closed type names; NullVersionRenamer returns each unchanged.
 */
namespace SeldaVik.Core.Application
{
    public interface IVersionRenamer
    {
        string GetSystemName(string systemName);
        string GetPinName(string systemName,string pinName);
        string GetClosedType(string type);
    }
}
