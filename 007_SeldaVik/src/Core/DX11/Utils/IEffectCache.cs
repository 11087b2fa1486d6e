namespace SeldaVik.Core.DX11.Utils
{
    using FeralTic.DX11;
    using SharpDX.Direct3D;

    /// <summary>
    /// A cache of effect working for EffectManager.
    /// </summary>
    public interface IEffectCache
    {
        /// <summary>
        /// Tries to fetch a compiled effect.
        /// </summary>
        /// <param name="path">The path to the effect.</param>
        /// <param name="Defines">The defines used by the effect.</param>
        /// <param name="effect">If it exists, the actual Effect.</param>
        /// <returns>True if the cache has that effect.</returns>
        bool TryGetEffect(string path, ShaderMacro[] Defines, out DX11Effect effect);

        /// <summary>
        /// Registers the file effect.
        /// </summary>
        /// <param name="path">The path where to find the file.</param>
        /// <param name="defines">The defines used by the effect.</param>
        /// <param name="effect">The compiled Effect.</param>
        void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect);
    }
}
