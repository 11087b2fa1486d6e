using System;
using Un4seen.Bass;

namespace SeldaVik.Core
{
    /// <summary>
    /// Initialises BASS on the default output device once for the process.
    /// </summary>
    public static class BassInitializerMinim
    {
        private static bool initialized;

        public static void Initialize()
        {
            if (initialized)
                return;
            initialized = Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
        }
    }
}
