/*
 * Lists metric length units from millimeters up to kilometers.
 */
namespace SeldaVik.Core.Maths
{
    public enum DistanceUnit
    {
        Millimeters,
        Centimeters,
        Meters,
        Kilometers
    }
}
