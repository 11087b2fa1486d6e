/*
 * Builds DirectWrite font collection loaders whose font data comes from a delegate, read either
 * from the .ttf and .otf resources of an assembly or from the files of one folder. Each instance
 * gets its own integer key, written into unmanaged memory and exposed through Key as the
 * collection key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.DirectWrite;

namespace SeldaVik.Graphics.Direct2D
{
    /// <summary>
    /// A DirectWrite font collection loader whose font files come from a delegate: the TrueType and
    /// OpenType fonts embedded in an assembly, or those of a folder. Key identifies the collection
    /// to DirectWrite.
    /// </summary>
    public class DelegateFontLoader : FontCollectionLoader
    {
        private static int nextKey;

        private readonly Func<IEnumerable<byte[]>> fontFiles;

        public DelegateFontLoader(Factory factory, Func<IEnumerable<byte[]>> fontFiles)
        {
            // The delegate is lazy: files or resources are read each time its result is
            // enumerated, not here.
            this.fontFiles = fontFiles;

            // A static counter starting from 1 keeps the keys of these loaders apart.
            var key = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(key, ++nextKey);
            Key = new DataPointer(key, sizeof(int));
        }

        public DataPointer Key { get; }

        public static DelegateFontLoader FromAssemblyResource(Factory factory, Assembly assembly)
        {
            return new DelegateFontLoader(factory, () => assembly.GetManifestResourceNames()
                .Where(IsFontFile)
                .Select(name =>
                {
                    using (var stream = assembly.GetManifestResourceStream(name))
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        return memory.ToArray();
                    }
                }));
        }

        public static DelegateFontLoader FromFolder(Factory factory, string path)
        {
            return new DelegateFontLoader(factory, () => Directory.GetFiles(path)
                .Where(IsFontFile)
                .Select(File.ReadAllBytes));
        }

        private static bool IsFontFile(string name)
        {
            // Matches by extension only, ignoring case, so Font.TTF counts and a .ttc collection
            // does not.
            return name.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".otf", StringComparison.OrdinalIgnoreCase);
        }
    }
}
