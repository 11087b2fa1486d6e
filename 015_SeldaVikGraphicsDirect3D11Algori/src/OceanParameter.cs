using System.Runtime.InteropServices;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    /// <summary>
    /// Sequential layout so field order matches the GPU-side parameter data. Reordering or
    /// inserting fields shifts every later offset, and the shader then reads wrong values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OceanParameter
    {
        // Horizontal dimension of the FFT. The FFT is calculated on a dmap_dim x dmap_dim grid. For tweaking the wave, you might only
        // need to change the value of #wind_dependency and/or #choppy_scale
        public int dmap_dim;
        
        // patch_length does not influence ocean wave animation on the GPU. It is used by CPU-based collision detection, if any. You can
        // tune this patch_length and dmap_dim to balance the FFT speed and other aspects such as collision detection accuracy.
        // For example, if you're making an ocean surface with large patch length but small dmap_dim (like 10m X 10m but using 32x32 FFT),
        // the waves will become unrecognizably flat. Because FFT itself doesn't create any small waves, each grid on the 32x32 FFT
        //  surface represents 31cm(= 10m / 32). With this setting, small details of the waves the ocean surface losts almost all, so that
        // the surface will become flat.
        public float patch_length;

        // The time factor to animate waves in each simulation step. A bigger value will result in faster wave animation. Usually
        // this parameter does not need tweaking.
        public float time_scale;

        // The wave amplitude parameter. Bigger value will lead to bigger waves. Usually this parameter does not
        // need tweaking.
        public float wave_amplitude;

        // 2D wind direction parameter. Usually this parameter does not need tweaking.
        public Vector2 wind_dir;

        // The wind speed parameter. Bigger value will lead to bigger waves. Usually this parameter does not
        // need tweaking.
        public float wind_speed;
        
        
        // Keeping some of the wind for global waves, while pushing some into fast waves.
        public float wind_dependency;
        
        // Lower value means more chopping, makes waves more rounded when above static object into '8' like shape
        public float choppy_scale;
    }
}
