using System.Linq;
using System.Reflection;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SharpDX;
using SharpDX.DXGI;
using Xunit;
using BaseShaders = SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders.BaseShaders;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// Parts 015 (volumes and fluids) and 021 (compute geometry) on the
    /// device stand-in.
    /// </summary>
    public class GpuAlgorithmsTests
    {
        /// <summary>
        /// A 3d fluid solver sized and stepped, its density meshed by marching cubes: the
        /// grids take the solver's size, and the cubes' buffers room for one float3 a cell.
        /// </summary>
        [Fact]
        public void FluidSolverAndMarchingCubesAreSizedFromTheirSettings()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            var size = new Int3(32, 16, 8);
            using (var fluid = new FluidSolver3d(device) { TimeStep = 0.1f, Iterations = 4 })
            using (var shaders = device.ShaderCollectionFactory.CreateShaderCollection<MarchingCubesShaders>())
            using (var cubes = new MarchingCubes(device, shaders))
            {
                fluid.SetSize(device.GraphicsContext, size, false, true);
                fluid.Apply(device.GraphicsContext, false, null, null, null);

                cubes.SetSize(size);
                cubes.SetTarget(fluid.Density, 0.5f);
                cubes.Apply(device.GraphicsContext);

                Assert.Equal(size, fluid.Velocity.Size);
                Assert.Equal(Format.R16G16B16A16_Float, fluid.Velocity.Format);
                Assert.Equal(size, fluid.Pressure.Size);
                Assert.Equal(Format.R16_Float, fluid.Pressure.Format);
                Assert.Equal(32 * 16 * 8 * 12, cubes.Geometry.VertexBuffers[0].Buffer.Description.SizeInBytes);
            }
        }

        static GpuGeometryDataStore CreateStore(Direct3D11GraphicsDevice device, BaseShaders baseShaders)
        {
            return new GpuGeometryDataStore(device,
                new GpuGeometryDescription { MaxVertexCount = 1000, MaxIndexCount = 3000, VertexWeightChannelCount = 2 },
                baseShaders, GpuGeometryPrimitiveKind.Triangle);
        }

        /// <summary>The compute geometry's buffers are sized from its element counts.</summary>
        [Fact]
        public void GpuGeometryBuffersAreSizedFromTheirElementCounts()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var store = CreateStore(device, baseShaders))
            {
                Assert.Equal(1000 * 12, store.GetVertexBuffer(GeometryVertexAttribute.Position).Buffer.Size);
                Assert.Equal(1000 * 12, store.GetVertexBuffer(GeometryVertexAttribute.Normal).Buffer.Size);
                Assert.Equal(3000 * 4, store.ReadIndexBuffer.Buffer.Size);
                // Weight slots wrap over the channel count: slot 3 of 2 channels is slot 1.
                Assert.Same(store.GetVertexWeightBuffer(1), store.GetVertexWeightBuffer(3));
            }
        }

        /// <summary>
        /// A transform modifier runs through the modifier context; after the pass the store
        /// swaps, so the geometry drawn is the one the pass wrote.
        /// </summary>
        [Fact]
        public void ModifierPassOutputBecomesTheDrawnGeometry()
        {
            var device = Direct3D11DeviceReadbackTests.CreateDevice();
            using (var baseShaders = device.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>())
            using (var store = CreateStore(device, baseShaders))
            using (var context = new GeometryModifierContext(device, store, device.GraphicsContext))
            using (var transform = new TransformVertices(device, device.ShaderCollectionFactory.CreateShaderCollection<TransformVertexShaders>()))
            {
                transform.Enabled = true;
                transform.matrix = Matrix.Translation(1, 2, 3);
                transform.parentModifiers = new Spread<GeometryModifierDelegate>();
                var before = store.Geometry;

                transform.Apply(context);
                store.UpdatePostDispatch(device.GraphicsContext);

                Assert.NotSame(before, store.Geometry);
            }
        }

        /// <summary>
        /// The water simulation's emitter macro is a define-or-not pair: the first variant leaves
        /// ENABLE_EMITTER out, the second defines it.
        /// </summary>
        [Fact]
        public void WaterEmitterMacroGivesAnUndefinedAndADefinedVariant()
        {
            var field = typeof(SimpleWaterSimulationShaders).GetField("ps", BindingFlags.Instance | BindingFlags.NonPublic);
            var combinations = ShaderPermutationGenerator.Generate(field.GetCustomAttributes().ToArray());

            Assert.Equal(2, combinations.Count);
            Assert.DoesNotContain(combinations[0], m => m.Name == "ENABLE_EMITTER");
            Assert.Contains(combinations[1], m => m.Name == "ENABLE_EMITTER" && m.Definition == "");
        }
    }
}
