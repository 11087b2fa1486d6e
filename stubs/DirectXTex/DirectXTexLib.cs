// Stand-in for DirectXTexLib, the program's wrapper over the native DirectXTex texture library
// (image decode/encode for DDS, PNG, JPEG ... into Direct3D 11 textures). The native library is
// not present on this machine, so every call that would decode or encode an image refuses with
// NotSupportedException; nothing is faked. Compiled into the program (it takes the program's own
// types), from stubs/. Called members only.
using System;
using SeldaVik.Graphics.Direct3D11.Texture;
using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    public static class DirectXTexLib
    {
        private static NotSupportedException Refuse(string what)
        {
            return new NotSupportedException("DirectXTex (native) is not available here: cannot " + what + ".");
        }

        public static Texture2dReadView LoadFromFile(Device device, ResourceTracker resourceTracker, string path, bool generateMips)
        {
            throw Refuse("decode the image file " + path);
        }

        public static Texture2dReadView LoadTexture2dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            throw Refuse("decode a 2d image from memory");
        }

        public static Texture3dReadView LoadTexture3dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            throw Refuse("decode a volume image from memory");
        }

        public static Texture1dReadView LoadTexture1dFromMemory(Device device, ResourceTracker resourceTracker, IntPtr dataPointer, int dataSize, bool generateMips)
        {
            throw Refuse("decode a 1d image from memory");
        }

        public static img_memory_result SaveToMemory(Direct3D11GraphicsDevice graphicsDevice, Texture2dReadView texture, ImageFormat format)
        {
            throw Refuse("encode a texture as " + format);
        }

        public static class NativeMethods
        {
            /// <summary>
            /// No blob is ever handed out by this stand-in, so there is nothing to free.
            /// </summary>
            public static void DeleteBlob(IntPtr blob)
            {
            }
        }
    }
}
