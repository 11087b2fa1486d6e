/*
 * Returns true when flagToCheck is None; otherwise true only if flagList has every bit of
 * flagToCheck set.
 */
namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public static class ParticleAttributeExtensions
    {
        public static bool ContainsFlags(this ParticleAttribute flagList, ParticleAttribute flagToCheck)
        {
            if (flagToCheck == ParticleAttribute.None)
            {
                return true;
            }
            return flagList.HasFlag(flagToCheck);
        }
    }
}
