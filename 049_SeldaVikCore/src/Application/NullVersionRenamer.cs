/*
 * Pass-through renamer: each method returns its name argument exactly as given, so renaming
 * through it changes nothing, null included.
 */
namespace SeldaVik.Core.Application
{
    public class NullVersionRenamer : IVersionRenamer
    {
        public string GetClosedType(string type)
        {
            return type;
        }

        public string GetPinName(string systemName, string pinName)
        {
            return pinName;
        }

        public string GetSystemName(string systemName)
        {
            return systemName;
        }
    }
}
