using System.Linq;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Library;
using SharpDX.D3DCompiler;
using Xunit;

namespace SeldaVik.Tests.Shaders
{
    public class FunctionLibraryTests
    {
        const string Library = @"
cbuffer cbWave { float amount = 0.5; float3 axis = float3(0, 1, 0); };
export float Wave(float3 p, float3 n, uint iv) { return dot(p, axis) * amount; }
export float3 Keep(float3 p) { return p; }
";

        [Fact]
        public void DisplacerOfACompiledLibraryIsPickedBySignatureAndCalledWithItsHiddenParameters()
        {
            // As a library script node does: a lib_5_0 compile, reflected, filtered by the signature.
            var compiled = ShaderBytecode.Compile(Library, "lib_5_0");
            var library = new LibraryReflection((byte[])(ShaderBytecode)compiled);
            var functions = library.FilterFunctions(new DisplaceFunctionSignature().Predicate).ToList();
            Assert.Equal(new[] { "Wave" }, functions.Select(f => f.Description.Name));

            var builder = new DisplaceFunctionBuilder(new IOptionalHandler[0]);
            builder.Construct("lib1", Library, functions[0]);

            Assert.True(builder.IsValid);
            Assert.Equal("Wave", builder.FunctionMetadata.FunctionName);
            // A displacer takes its inputs from the library's first constant buffer.
            Assert.Equal(2, builder.FunctionMetadata.Parameters.Length);
            Assert.Equal(Library, builder.IncludeCode);
            Assert.Contains("float3 lib1_p;", builder.HiddenCbufferCode);
            Assert.Contains("uint lib1_iv;", builder.HiddenCbufferCode);
            Assert.Equal("Wave(p,lib1_p,lib1_n,lib1_iv);", builder.FunctionCall("p"));
        }
    }
}
