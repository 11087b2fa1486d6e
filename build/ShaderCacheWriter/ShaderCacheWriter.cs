using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Compositing;
using SharpDX.Direct3D11;
using Zio.FileSystems;

namespace SeldaVik.Build
{
    /// <summary>
    /// Writes the player's embedded shader cache (059_SeldaVikApp/shadercache: files.json and
    /// bytecode/, read by 002 EmbeddedShaderBuilder) with the program's own code: 006
    /// VFSCachedShaderBuilder over a ShaderBuilder of the data folder, filled by 014
    /// BuildShaderByteCodes, which expands each field's variants as InjectShaders asks for them.
    /// Run from the repository root: mono build/ShaderCacheWriter/bin/Debug/net48/ShaderCacheWriter.exe
    /// </summary>
    public static class ShaderCacheWriter
    {
        /// <summary>
        /// The shader collections the player creates: the device's defaults, the render window's
        /// blit (also the effect processor's, through MipRenderer) with its full-screen triangle,
        /// and those of the registry's simple mixer, vignette unit and iq noise.
        /// </summary>
        public static readonly Type[] Collections =
        {
            typeof(DefaultShaders), typeof(BlitShaders), typeof(FullScreenTriangleShaders),
            typeof(SimpleBlendShaders), typeof(VignetteShaders), typeof(iQNoiseShaders)
        };

        public static void Main()
        {
            Write("059_SeldaVikApp/data", "059_SeldaVikApp/shadercache");
        }

        /// <summary>
        /// Writes a new cache into cacheFolder (emptied first) from the sources in dataFolder;
        /// throws when a source fails to compile.
        /// </summary>
        public static void Write(string dataFolder, string cacheFolder)
        {
            if (Directory.Exists(cacheFolder))
                Directory.Delete(cacheFolder, true);
            Directory.CreateDirectory(cacheFolder);

            var disk = new PhysicalFileSystem();
            var data = new SubFileSystem(disk, disk.ConvertPathFromInternal(Path.GetFullPath(dataFolder)));
            var cache = new SubFileSystem(disk, disk.ConvertPathFromInternal(Path.GetFullPath(cacheFolder)));
            var log = new ErrorLog();
            var builder = new VFSCachedShaderBuilder(log, cache,
                new ShaderBuilder(new ShaderDataStore(data), new ShaderIncludeHandler(new MemoryFileSystem())),
                (list, indented) => JsonConvert.SerializeObject(list, Formatting.Indented),
                JsonConvert.DeserializeObject<List<VFSCachedShaderBuilder.ShaderCacheDTO>>);

            using (var device = new Direct3D11GraphicsDevice(builder, DeviceCreationFlags.None, new GraphicsDeviceConfiguration()))
            {
                foreach (var collection in Collections)
                    device.BuildShaderByteCodes(collection);
            }

            if (log.Errors.Count > 0)
                throw new InvalidOperationException(string.Join(Environment.NewLine, log.Errors));
        }

        private class ErrorLog : ILogger
        {
            public readonly List<string> Errors = new List<string>();

            public void Log(NotificationSeverity severity, string message)
            {
                if (severity == NotificationSeverity.Error)
                    Errors.Add(message);
            }
        }
    }
}
