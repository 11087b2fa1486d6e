/*
 * Tests geometry operators on a device from the readback tests' helper. One test compiles the
 * noise displace function's shader part into a small compute host kept in an in-memory file
 * system, then reflects the resulting bytecode to check its constant buffer. The others build a
 * geometry data store and a modifier context over that device. They call an operator's This to get
 * a modifier delegate and run it on the context at once. Parent modifiers are delegates that only
 * increment a local counter, so a test can tell whether the operator ran them.
 */
using System;
using System.IO;
using System.Linq;
using SeldaVik.Core.Application;
using SeldaVik.Core.Collections;
using SeldaVik.Core.D3DCompiler;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.IO;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Xunit;
using Zio;
using Zio.FileSystems;
using BaseShaders = SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders.BaseShaders;

namespace SeldaVik.Tests.Library
{
    /// <summary>
    /// Parts 028 (shader function operators) and 036 (geometry modifiers).
    /// </summary>
    public class GeometryModifierLibraryTests
    {
        /// <summary>
        /// The noise displace function's shader part, read from the program's data folder and
        /// assembled into a compute host, declares the constants its Attach writes (register b2, in
        /// the layout of the operator's constant struct).
        /// </summary>
        [Fact]
        public void NoiseDisplaceFunctionAssemblesIntoAHostWithTheConstantsItsAttachWrites()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var physical = new PhysicalFileSystem();
            // The data folder is found next to the test assembly, so the shader parts must be
            // copied to the build output for this test to find them.
            var data = new SubFileSystem(physical, physical.ConvertPathFromInternal(
                Path.Combine(Path.GetDirectoryName(typeof(GeometryModifierLibraryTests).Assembly.Location), "data")));
            var hosts = new MemoryFileSystem();
            hosts.CreateDirectory("/hosts");
            // Apart from an empty CS entry point, the host holds only this include, so any
            // constants in the reflected bytecode must come in through
            // displace_function_declaration.fxh.
            hosts.WriteAllText("/hosts/displace.fx",
                "#include <displace_function_declaration.fxh>\n[numthreads(64, 1, 1)]\nvoid CS(uint3 id : SV_DispatchThreadID) { }\n");

            // The provider gets the physical file system and then the data subfolder in each of
            // its three remaining places.
            var displace = new DisplaceNoise(device, new FileSystemProvider(physical, data, data, data));
            // The asserts below check the constant layout only, not the two vectors and the float
            // passed here.
            displace.This(new Vector3(1, 2, 3), new Vector3(4, 5, 6), 0.5f);
            var assembler = new ShaderPartsAssembler(new ShaderDataStore(hosts), new ShaderPartsIncludeHandler(new MemoryFileSystem()), new SerializationService());
            // A fresh Guid is enough here; the descriptor names the in-memory host, the compute
            // shader type and the CS entry point.
            var byteCode = assembler.Assemble(Guid.NewGuid(), new ShaderDescriptor("/hosts/displace.fx", ShaderByteCodeType.ComputeShader, "CS"), displace.ShaderPart);

            // Assert.Single fails unless the bytecode has exactly one constant buffer.
            var constants = Assert.Single(ShaderReflectionBuilder.ReflectShaderBytecode(byteCode.Data).ConstantsBuffers);
            Assert.Equal(2, constants.BindSlot);
            Assert.Equal(new[] { "NoiseFrequency", "NoiseStrength", "NoiseOffset" }, constants.Variables.Select(v => v.Name));
            // These are byte offsets. NoiseFrequency covers bytes 0 to 11 and NoiseStrength the
            // last 4 bytes of that 16-byte register, so NoiseOffset starts the next register at
            // 16.
            Assert.Equal(new[] { 0, 12, 16 }, constants.Variables.Select(v => v.Location));
            // The part's code must contain the function name followed by an opening parenthesis,
            // so the name the operator reports appears as a call or definition.
            Assert.Contains(displace.FunctionName + "(", displace.ShaderPart.Code);
        }

        /// <summary>
        /// The face weight blend runs its pass and then its parent modifiers over a geometry
        /// with two face weight channels; with fewer there is nothing to blend, and it skips both.
        /// </summary>
        [Theory]
        [InlineData(2, 1)]
        [InlineData(1, 0)]
        public void FaceWeightBlendRunsItsParentsOnlyOverTwoWeightChannels(int faceWeightChannels, int parentRuns)
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            int runs = 0;
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var store = new GpuGeometryDataStore(device,
                new GpuGeometryDescription { MaxVertexCount = 100, MaxIndexCount = 300, FaceWeightChannelCount = faceWeightChannels },
                baseShaders, GpuGeometryPrimitiveKind.Triangle))
            using (var context = new GeometryModifierContext(device, store, device.GraphicsContext))
            using (var blend = new CombineFaceweightModifier(device))
            {
                // A spread of one parent delegate; each call increments runs, so runs counts how
                // often the blend ran its parents.
                var parents = new Spread<GeometryModifierDelegate>(new GeometryModifierDelegate[] { c => runs++ }, 1);

                // The fourth argument is the last channel index, faceWeightChannels - 1: 1 for two
                // channels, 0 for one. The returned delegate is invoked at once on the context.
                blend.This(true, 0.5f, 0, faceWeightChannels - 1, 0, parents)(context);

                // Per the inline data: two channels give one parent run, one channel gives none.
                Assert.Equal(parentRuns, runs);
            }
        }

        /// <summary>
        /// A disabled face weight writer skips its own write but still runs its parent modifiers.
        /// </summary>
        [Fact]
        public void DisabledFaceWeightWriterStillRunsItsParents()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            int runs = 0;
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var store = new GpuGeometryDataStore(device,
                new GpuGeometryDescription { MaxVertexCount = 100, MaxIndexCount = 300, FaceWeightChannelCount = 1 },
                baseShaders, GpuGeometryPrimitiveKind.Triangle))
            using (var context = new GeometryModifierContext(device, store, device.GraphicsContext))
            using (var write = new WriteFaceWeightModifier(device, null, null))
            {
                var parents = new Spread<GeometryModifierDelegate>(new GeometryModifierDelegate[] { c => runs++ }, 1);

                // The false argument turns the writer off; the empty string and 0 go in unused by
                // any assert.
                write.This("", false, 0, parents)(context);

                // Exactly one run: the single parent delegate ran once even though the writer was
                // off.
                Assert.Equal(1, runs);
            }
        }

        /// <summary>
        /// The extrude-bevel operator hands its generation settings, with its strength, to the
        /// modifier context when it runs.
        /// </summary>
        [Fact]
        public void ExtrudeBevelRunsWithItsGenerationSettings()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var store = new GpuGeometryDataStore(device, new GpuGeometryDescription { MaxVertexCount = 100, MaxIndexCount = 300 },
                baseShaders, GpuGeometryPrimitiveKind.Quad))
            using (var context = new GeometryModifierContext(device, store, device.GraphicsContext))
            using (var extrude = new ExtrudeBevelQuadModifier(device, null, null))
            {
                var generation = GeometryModifierContext.ModifierSettings.Default;
                // FixedGeneration is set to 1 so the assert below can tell these settings from the
                // defaults.
                generation.FixedGeneration = 1;

                // Strength is a vector of 2 on each axis; the parent spread is empty, so only the
                // operator's own work runs.
                extrude.This("", true, new Vector3(2), 1f, 1f, generation, new Spread<GeometryModifierDelegate>())(context);

                // The context keeps its settings in the private field "settings"; if that field is
                // renamed, GetField returns null and GetValue throws.
                var settings = (GeometryModifierContext.ModifierSettings)typeof(GeometryModifierContext)
                    .GetField("settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(context);
                Assert.Equal(1, settings.FixedGeneration);
                // The strength given to This ends up as the context's FixedDisplacementStrength.
                Assert.Equal(new Vector3(2), settings.FixedDisplacementStrength);
            }
        }

        /// <summary>
        /// A disabled apply node that may not build a store while it has none (enable if null
        /// off) gives no geometry.
        /// </summary>
        [Fact]
        public void DisabledApplyWithoutAStoreGivesNoGeometry()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var source = new GpuGeometryDataStore(device, new GpuGeometryDescription { MaxVertexCount = 100, MaxIndexCount = 300 },
                baseShaders, GpuGeometryPrimitiveKind.Triangle))
            using (var apply = new AppyModifiers(device))
            {
                // Only the first of the six out values is kept; enabled and enableIfNull are both
                // off, with no store of its own yet.
                var result = apply.This(out var indices, out _, out _, out _, out _, out _, source.Geometry,
                    new Spread<GeometryModifierDelegate>(), enabled: false, enableIfNull: false);

                Assert.Null(result);
                // The index output is null as well as the geometry.
                Assert.Null(indices);
            }
        }
    }
}
