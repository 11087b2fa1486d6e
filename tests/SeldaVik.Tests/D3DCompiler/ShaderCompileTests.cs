/*
 * Exercises the shader compile pipeline over in-memory Zio file systems. A ShaderBuilder reads
 * each effect through a ShaderDataStore over one file system and resolves angle-bracket includes
 * through a handler over another. The tests wrap that builder in a memory cache, a VFS-backed
 * cache or a parts assembler, then reflect the bytecode to see which constant buffers, defaults
 * and resources came through the includes. xUnit makes a new instance of the class for each test,
 * so the constructor writes the files again every time and a test may delete or rewrite them
 * freely.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SharpDX;
using Xunit;
using Zio;
using Zio.FileSystems;

namespace SeldaVik.Tests.D3DCompiler
{
    public class ShaderCompileTests
    {
        /// <summary>
        /// Keeps only the message text, in arrival order, and drops the severity, so a test can
        /// check for one exact message string.
        /// </summary>
        private class ListLogger : ILogger
        {
            public readonly List<string> Messages = new List<string>();
            public void Log(NotificationSeverity severity, string message) { Messages.Add(message); }
        }

        /// <summary>
        /// Holds the effect sources under /fx. The tests show quoted includes such as
        /// "tintparams.fxh" being found here, next to the effect that includes them.
        /// </summary>
        private readonly MemoryFileSystem shaders = new MemoryFileSystem();
        /// <summary>
        /// Root for system includes, handed to the include handler; tint.fx reaches common.fxh here
        /// through its angle-bracket include.
        /// </summary>
        private readonly MemoryFileSystem system = new MemoryFileSystem();
        /// <summary>
        /// One pixel-shader descriptor for tint.fx with entry point PS, shared by several tests and
        /// compared by reference in the missing-include test.
        /// </summary>
        private readonly ShaderDescriptor descriptor = new ShaderDescriptor("/fx/tint.fx", ShaderByteCodeType.PixelShader, "PS");

        public ShaderCompileTests()
        {
            shaders.CreateDirectory("/fx");
            // tint.fx uses Scale from the system include and tint from the quoted include, so it
            // compiles only when both includes resolve.
            shaders.WriteAllText("/fx/tint.fx",
                "#include \"tintparams.fxh\"\n#include <common.fxh>\n" +
                "Texture2D inputTexture : register(t0);\nSamplerState linearSampler;\n" +
                "float4 PS(float4 p : SV_POSITION, float2 uv : TEXCOORD0) : SV_Target { return Scale(inputTexture.Sample(linearSampler, uv) * tint); }\n");
            // Five constants of different types in slot b1; only amount (0.5), tint (1,0,0,1) and
            // mode (3) have defaults, and the reflection test reads them back by index.
            shaders.WriteAllText("/fx/tintparams.fxh", "cbuffer cbTint : register(b1)\n{\n    float amount = 0.5;\n    float3 direction;\n    float4 tint = float4(1, 0, 0, 1);\n    float4x4 tW;\n    int mode = 3;\n};\n");
            system.WriteAllText("/common.fxh", "float4 Scale(float4 c) { return c * 2; }\n");
        }

        private ShaderBuilder CreateBuilder()
        {
            // Builds a new builder on each call, so every cache wrapper or session in a test gets
            // its own builder over the same two file systems.
            return new ShaderBuilder(new ShaderDataStore(shaders), new ShaderIncludeHandler(system));
        }

        [Fact]
        public void CompilesThroughIncludesCachesInMemoryAndReflectsTheIncludedConstants()
        {
            var cached = new MemoryCachedShaderBuilder(CreateBuilder());

            var byteCode = cached.GetByteCode(descriptor);
            // A separately built but equal descriptor returns the very same bytecode object, so
            // the memory cache matches descriptors by value and not by reference.
            Assert.Same(byteCode, cached.GetByteCode(new ShaderDescriptor("/fx/tint.fx", ShaderByteCodeType.PixelShader, "PS")));

            var reflection = ShaderReflectionBuilder.ReflectShaderBytecode(byteCode.Data);
            var buffer = Assert.Single(reflection.ConstantsBuffers);
            Assert.Equal("cbTint", buffer.Name);
            Assert.Equal(1, buffer.BindSlot);
            // Variables come back in declaration order, which is why indexes 0, 2 and 4 pick
            // amount, tint and mode below.
            Assert.Equal(new[] { "amount", "direction", "tint", "tW", "mode" }, buffer.Variables.Select(v => v.Name));
            // Defaults come back typed: a float for amount, a Vector4 for tint and an int for
            // mode.
            Assert.Equal(0.5f, buffer.Variables[0].DefaultValue);
            Assert.Equal(new Vector4(1, 0, 0, 1), buffer.Variables[2].DefaultValue);
            Assert.Equal(3, buffer.Variables[4].DefaultValue);
            // The texture comes before the sampler, matching their declaration order in tint.fx.
            Assert.Equal(new[] { ShaderResourceKind.Texture2D, ShaderResourceKind.Sampler }, reflection.ShaderResources.Select(r => r.Kind).ToArray());
        }

        [Fact]
        public void MissingIncludeFailsWithItsNameAndTheFailureIsNotCached()
        {
            // The quoted include is removed before the builder exists, so the very first compile
            // fails.
            shaders.DeleteFile("/fx/tintparams.fxh");
            var cached = new MemoryCachedShaderBuilder(CreateBuilder());

            var error = Assert.Throws<ShaderCompilationException>(() => cached.GetByteCode(descriptor));
            Assert.Contains("tintparams.fxh", error.Message);
            // The exception carries the same descriptor object that was passed in.
            Assert.Same(descriptor, error.ShaderDescriptor);

            // With the include put back, declaring only tint, the same cache compiles; that could
            // not happen if the failure had been stored for the descriptor.
            shaders.WriteAllText("/fx/tintparams.fxh", "float4 tint;\n");
            Assert.NotNull(cached.GetByteCode(descriptor));
        }

        [Fact]
        public void PartsAssemblerServesAngleIncludesFromPartsBeforeSystemFilesAndKeepsTheBytes()
        {
            // host.fx includes displace.fxh with angle brackets, and both the system file system
            // and the part supply a file of that name with different buffers, so the reflected
            // buffer name shows which one was compiled.
            shaders.WriteAllText("/fx/host.fx", "#include <displace.fxh>\nfloat4 VS(float4 p : POSITION) : SV_POSITION { return p; }\n");
            system.WriteAllText("/displace.fxh", "cbuffer cbSystem { float systemValue; };\n");
            var serialization = new SeldaVik.Core.Application.SerializationService();
            var assembler = new ShaderPartsAssembler(new ShaderDataStore(shaders), new ShaderPartsIncludeHandler(system), serialization);
            var id = System.Guid.NewGuid();

            var byteCode = assembler.Assemble(id, new ShaderDescriptor("/fx/host.fx", ShaderByteCodeType.VertexShader, "VS"),
                new StringShaderPart("displace.fxh", "cbuffer cbPart { float partValue; };\n"));

            Assert.Equal("cbPart", Assert.Single(ShaderReflectionBuilder.ReflectShaderBytecode(byteCode.Data).ConstantsBuffers).Name);
            // The assembler registers the bytecode with the serialization service under the given
            // id, and the stored array is the same reference as the returned data.
            Assert.Same(byteCode.Data, serialization.binarySerializers[id].BinaryData);
        }

        [Fact]
        public void DefinesChooseWhichIncludesAreOpenedAndAreCachedApart()
        {
            // Without HIGH the #else branch includes tintparams.fxh, which exists; with HIGH the
            // shader needs high.fxh, which does not.
            shaders.WriteAllText("/fx/quality.fx", "#ifdef HIGH\n#include \"high.fxh\"\n#else\n#include \"tintparams.fxh\"\n#endif\nfloat4 PS() : SV_Target { return tint; }\n");
            var quality = new ShaderDescriptor("/fx/quality.fx", ShaderByteCodeType.PixelShader, "PS");
            var cached = new MemoryCachedShaderBuilder(CreateBuilder());

            Assert.NotNull(cached.GetByteCode(quality));
            // The macro variant fails right after the plain one compiled, so the cache cannot
            // answer a descriptor that differs only in macros with the plain result.
            var error = Assert.Throws<ShaderCompilationException>(() => cached.GetByteCode(quality.WithMacros(new SharpDX.Direct3D.ShaderMacro("HIGH", "1"))));
            Assert.Contains("high.fxh", error.Message);
        }

        [Fact]
        public void VfsCacheWritesItsIndexAndServesTheStoredBytecodeToANewSession()
        {
            var cache = new MemoryFileSystem();
            var logger = new ListLogger();
            // The serializer ignores the indented flag and writes the list as compact JSON.
            System.Func<List<VFSCachedShaderBuilder.ShaderCacheDTO>, bool, string> serialize = (list, indented) => JsonConvert.SerializeObject(list);
            System.Func<string, List<VFSCachedShaderBuilder.ShaderCacheDTO>> deserialize = JsonConvert.DeserializeObject<List<VFSCachedShaderBuilder.ShaderCacheDTO>>;

            var first = new VFSCachedShaderBuilder(logger, cache, CreateBuilder(), serialize, deserialize).GetByteCode(descriptor);
            // After one compile the cache holds exactly one file under /bytecode, and it contains
            // the raw bytecode bytes.
            var stored = Assert.Single(cache.EnumerateFiles("/bytecode"));
            Assert.Equal(first.Data, cache.ReadAllBytes(stored));

            // The source is gone, so only the cache can answer the next session.
            shaders.DeleteFile("/fx/tint.fx");
            // A new builder instance over the same cache file system reads the stored index and
            // bytes.
            var second = new VFSCachedShaderBuilder(logger, cache, CreateBuilder(), serialize, deserialize).GetByteCode(descriptor);
            Assert.Equal(first.Data, second.Data);

            var uncached = new ShaderDescriptor("/fx/tint.fx", ShaderByteCodeType.VertexShader, "VS");
            // tint.fx has no VS entry and its source is already deleted, so neither the cache nor
            // the compiler can answer. GetByteCode returns null instead of throwing, and the log
            // gets a message equal to "Failed to compile shader".
            Assert.Null(new VFSCachedShaderBuilder(logger, cache, CreateBuilder(), serialize, deserialize).GetByteCode(uncached));
            Assert.Contains("Failed to compile shader", logger.Messages);
        }

        [Fact]
        public void CompileFromSourceCompilesTheFileThePathNames()
        {
            var path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, "cbuffer cbTint { float4 tint; };\nfloat4 PS() : SV_Target { return tint; }\n");
            // CompileFromSource reads the path from the real disk, not through the in-memory
            // stores. The temp file is deleted as soon as the result exists.
            var result = new ShaderDescriptor(path, ShaderByteCodeType.PixelShader, "PS").CompileFromSource();
            System.IO.File.Delete(path);

            Assert.Equal("cbTint", Assert.Single(ShaderReflectionBuilder.ReflectShaderBytecode(result.Bytecode.Data).ConstantsBuffers).Name);
        }
    }
}
