/*
 * Tests how effects and shaders are loaded: from the program's data folder, from an embedded cache
 * read through an in-memory file system, and by registering compiled effects with the cache. The
 * managers are shared singletons, so each test that swaps in a cache restores an empty cache in
 * finally, keeping later tests unaffected. The constructor first points the data path at the
 * copied data folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Utils;
using SeldaVik.Core.IO;
using SeldaVik.DX11;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Xunit;

namespace SeldaVik.Tests.Effects
{
    public class EffectManagerTests
    {
        /// <summary>
        /// The same two defines are used to compile, look up and register the directional light
        /// variant.
        /// </summary>
        private static readonly ShaderMacro[] DirectionalDefines = { new ShaderMacro("USE_INTERFACE", "0"), new ShaderMacro("LIGHT_TYPE", "1") };

        public EffectManagerTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test; Use
            // returns early once the configuration is set.
            ProgramDataFolder.Use();
        }

        /// <summary>
        /// Files are keyed by the exact path string, so keys must use the cache's relative paths
        /// with backslashes; loading a missing key throws KeyNotFoundException from the dictionary
        /// indexer.
        /// </summary>
        internal class MemoryFiles : IFileSystem
        {
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            public string RootPath { get { return ""; } }
            public bool Exists(string path) { return Files.ContainsKey(path); }
            public string LoadText(string path) { return Encoding.UTF8.GetString(Files[path]); }
            public byte[] LoadBytes(string path) { return Files[path]; }
            public Stream LoadStream(string path) { return new MemoryStream(Files[path]); }
        }

        [Fact]
        public void EffectInstanceIsMadeFromTheDataFolderFile()
        {
            using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
            {
                var instance = EffectManager.Instance.GetInstance(device, "lights.ps.Directional", DirectionalDefines);
                Assert.True(instance.GetVariableBySemantic("LIGHTDIR").IsValid);
            }
        }

        [Fact]
        public void EffectCacheAnswersBeforeTheDataFolder()
        {
            var compiled = EffectManager.Instance.GetEffect("lights.ps.Directional", DirectionalDefines);
            var files = new MemoryFiles();
            // The index lists one shader path with a single variant without defines, stored as
            // a.fxc; its bytes are the real compiled directional effect, so they load as a valid
            // effect.
            files.Files["effectcache\\files.json"] = Encoding.UTF8.GetBytes(
                "[{\"ShaderPath\":\"cached.only\",\"Shaders\":[{\"ShaderPath\":\"cached.only\",\"HasDefines\":false,\"Defines\":null,\"CompiledEffectPath\":\"a.fxc\"}]}]");
            files.Files["effectcache\\bytecode\\a.fxc"] = compiled.ByteCode;

            EffectManager.Instance.EffectCache = new EmbeddedEffectCache(files);
            try
            {
                // No shaders\fx\cached\only.fx exists: the effect comes from the cache's bytecode.
                var cached = EffectManager.Instance.GetEffect("cached.only");
                Assert.True(cached.IsCompiled);
                Assert.Equal(compiled.ByteCode, cached.ByteCode);
                // Only the variant without defines is indexed, so a request with defines gets no
                // cache entry and the call throws an IOException or a subclass.
                Assert.ThrowsAny<IOException>(() => EffectManager.Instance.GetEffect("cached.only", DirectionalDefines));
            }
            finally
            {
                // Restores the singleton's cache even when an assert fails, so later tests don't
                // see this test's entries.
                EffectManager.Instance.EffectCache = new EmptyEffectCache();
            }
        }

        /// <summary>
        /// Never answers a lookup, so every GetEffect compiles, and records each registration as
        /// path:define count.
        /// </summary>
        private class RecordingCache : IEffectCache
        {
            public readonly List<string> Registered = new List<string>();
            public bool TryGetEffect(string path, ShaderMacro[] defines, out DX11Effect effect) { effect = null; return false; }
            public void RegisterFileEffect(string path, ShaderMacro[] defines, DX11Effect effect) { Registered.Add(path + ":" + defines.Length); }
        }

        [Fact]
        public void CompiledEffectIsRegisteredUnderItsNameAndDefines()
        {
            var cache = new RecordingCache();
            EffectManager.Instance.EffectCache = cache;
            try
            {
                EffectManager.Instance.GetEffect("lights.ps.Directional", DirectionalDefines);
                // Exactly one registration, keyed by the path and the 2 entries of
                // DirectionalDefines.
                Assert.Equal(new[] { "lights.ps.Directional:2" }, cache.Registered);
            }
            finally
            {
                EffectManager.Instance.EffectCache = new EmptyEffectCache();
            }
        }

        [Fact]
        public void ShaderManagerTakesAShaderFromTheEmbeddedShaderCache()
        {
            // Compiled from the data folder before the embedded cache replaces the default, so its
            // bytecode can be served as b.fxc; the shader cache reads under cache\ rather than
            // effectcache\.
            var compiled = ShaderManager.Instance.GetShader("lights.ps.Directional", DirectionalDefines);
            var files = new MemoryFiles();
            files.Files["cache\\files.json"] = Encoding.UTF8.GetBytes(
                "[{\"ShaderPath\":\"cached.shader\",\"Shaders\":[{\"ShaderPath\":\"cached.shader\",\"HasDefines\":false,\"Defines\":null,\"CompiledEffectPath\":\"b.fxc\"}]}]");
            files.Files["cache\\bytecode\\b.fxc"] = compiled.ByteCode;

            ShaderManager.Instance.ShaderCache = new EmbeddedShaderCache(files);
            try
            {
                using (var device = new RenderDevice(DeviceCreationFlags.None, 0))
                {
                    var instance = ShaderManager.Instance.GetShaderInstance(device, "cached.shader");
                    // The cached bytecode is the directional shader, so the instance built from
                    // cached.shader lists its one technique.
                    Assert.Equal(new[] { "Directional" }, instance.Techniques);
                }
            }
            finally
            {
                ShaderManager.Instance.ShaderCache = new EmptyShaderCache();
            }
        }
    }
}
