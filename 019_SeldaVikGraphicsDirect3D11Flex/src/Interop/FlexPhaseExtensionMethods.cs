/*
 * Clears the chosen FlexPhase bits: removing Fluid from SelfCollide | Fluid leaves SelfCollide,
 * and absent bits stay unchanged.
 */
namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public static class FlexPhaseExtensionMethods
    {
        public static FlexPhase RemoveFlag(this FlexPhase current, FlexPhase flagToRemove)
        {
            current &= ~flagToRemove;
            return current;
        }
    }
}
