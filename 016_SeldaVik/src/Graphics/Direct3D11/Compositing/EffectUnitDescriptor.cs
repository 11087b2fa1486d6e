/*
 * Plain data types shared by every effect unit: per-unit mask settings, and a descriptor that the
 * processor context reads before each pass.
 */
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Compositing
{
    public class EffectUnitMaskProperties
    {
        public enum MaskSelectionMode
        {
            Local,
            Global,
        }

        /// <summary>
        /// A single shared, mutable instance returned by Default, so changes made through it are
        /// seen by all users.
        /// </summary>
        private static EffectUnitMaskProperties defaultMaskProps = new EffectUnitMaskProperties();
        public bool UseMask;
        public bool InvertMask;
        public Texture2dReadView LocalMask;
        public MaskSelectionMode MaskMode;
        /// <summary>
        /// Gets whether the effect using local mask or not.
        /// </summary>
        public bool UseLocalMask { get { return this.UseMask && this.MaskMode == MaskSelectionMode.Local && this.LocalMask != null; } }

        public static EffectUnitMaskProperties Default { get { return defaultMaskProps; } }
    }

    public class EffectUnitDescriptor
    {
        public bool ContextOnlyOperation;
        public bool RequiresMipChain;
        public bool OutputCustomFormat;
        public int InputTextureSlot;

        /// <summary>
        /// When set, the processor context clears the write target to this color before the unit's
        /// pass.
        /// </summary>
        public Color4? ClearColor;
    }
}
