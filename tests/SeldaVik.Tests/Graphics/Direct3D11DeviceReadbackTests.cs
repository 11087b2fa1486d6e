using System.Text;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Xunit;
using Device = SharpDX.Direct3D11.Device;

namespace SeldaVik.Tests.Graphics
{
    /// <summary>
    /// The graphics device made as DX11Module makes it (DXGI factory, device, shader
    /// builder, default configuration); a buffer made with initial data is read back through the
    /// device's own staging copy, and a query through its context.
    /// </summary>
    public class Direct3D11DeviceReadbackTests
    {
        /// <summary>
        /// No shader sources or shader cache ship with the tests: each shader's bytecode is its
        /// path and entry point.
        /// </summary>
        internal sealed class NamedByteCodeBuilder : IShaderByteCodeBuilder
        {
            public ShaderByteCode GetByteCode(ShaderDescriptor d)
                => new ShaderByteCode(d.ShaderType, Encoding.UTF8.GetBytes(d.Path + "|" + d.EntryPoint));

            public string ResolveShaderPath(ShaderDescriptor d) => d.Path;
        }

        internal static Direct3D11GraphicsDevice CreateDevice(IShaderByteCodeBuilder byteCodeBuilder = null)
        {
            var d3dDevice = new Device(DriverType.Hardware, DeviceCreationFlags.BgraSupport, FeatureLevel.Level_11_1, FeatureLevel.Level_11_0);
            var device = new Device1(d3dDevice.NativePointer);
            SharpDX.DXGI.Factory factory;
            using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
                factory = dxgiDevice.GetParent<SharpDX.DXGI.Adapter>().GetParent<SharpDX.DXGI.Factory>();
            return new Direct3D11GraphicsDevice(factory, device, byteCodeBuilder ?? new NamedByteCodeBuilder(), new GraphicsDeviceConfiguration());
        }

        [Fact]
        public void BufferWithInitialDataReadsBackThroughTheDevice()
        {
            var graphicsDevice = CreateDevice();
            var data = new[] { new Int3(1, 2, 3), new Int3(4, 5, 6), new Int3(7, 8, 9) };

            using (var buffer = ImmutableStructuredBuffer.CreateFromArray((Device)graphicsDevice, graphicsDevice.ResourceFactory.ResourceTracker, data, data.Length))
            {
                Assert.Equal(data, graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Int3>(buffer));
            }
        }

        /// <summary>A time range, as GlobalTimestamp takes one each frame, reads back.</summary>
        [Fact]
        public void TimeRangeReadsBackTheTimeBetweenItsBeginAndEnd()
        {
            var graphicsDevice = CreateDevice();
            using (var query = graphicsDevice.Queries.CreateTimeRange())
            {
                graphicsDevice.GraphicsContext.Queries.BeginTimeRange(query);
                System.Threading.Thread.Sleep(20);
                graphicsDevice.GraphicsContext.Queries.EndTimeRange(query);

                Assert.True(graphicsDevice.GraphicsContext.Queries.TryGetTimeRange(query, out System.TimeSpan elapsed));
                Assert.InRange(elapsed.TotalMilliseconds, 15, 5000);
            }
        }

        /// <summary>A readback task pushed to the queued encoder returns what the task read.</summary>
        [Fact]
        public void ReadbackTaskOnTheQueuedEncoderReturnsTheReadValue()
        {
            var graphicsDevice = CreateDevice();
            graphicsDevice.RecordMode = CommandRecordMode.Queued;
            Assert.Equal(7, graphicsDevice.CommandEncoder.EnqueueReadbackTask("Read", ctx => 7));
        }

        /// <summary>
        /// A refilled appender's tangents come from its own triangle only; the triangle left
        /// in its storage from before Reset (u along +Y at vertex 0) adds nothing.
        /// </summary>
        [Fact]
        public void TangentsOfARefilledAppenderComeFromItsOwnTriangles()
        {
            var graphicsDevice = CreateDevice();
            var appender = new TriangleGeometryAppender(8, 4);
            appender.AppendVertex(new Vector3(0, 0, 0), Vector3.UnitZ, new Vector2(0, 0));
            appender.AppendVertex(new Vector3(1, 0, 0), Vector3.UnitZ, new Vector2(1, 0));
            appender.AppendVertex(new Vector3(0, 1, 0), Vector3.UnitZ, new Vector2(0, 1));
            appender.AppendVertex(new Vector3(0, 1, 0), Vector3.UnitZ, new Vector2(1, 0));
            appender.AppendVertex(new Vector3(-1, 0, 0), Vector3.UnitZ, new Vector2(0, 1));
            appender.AppendTriangle(new Int3(0, 1, 2));
            appender.AppendTriangle(new Int3(0, 3, 4));

            appender.Reset();
            appender.AppendVertex(new Vector3(0, 0, 0), Vector3.UnitZ, new Vector2(0, 0));
            appender.AppendVertex(new Vector3(1, 0, 0), Vector3.UnitZ, new Vector2(1, 0));
            appender.AppendVertex(new Vector3(0, 1, 0), Vector3.UnitZ, new Vector2(0, 1));
            appender.AppendTriangle(new Int3(0, 1, 2));

            var geometry = graphicsDevice.GeometryFactory.FromTriangleAppender(appender, true, out var resources);
            using (resources)
            {
                var tangents = graphicsDevice.GraphicsContext.ReadbackPipeline.ReadBufferDebug<Vector3>(geometry.VertexBuffers[3].Buffer);
                Assert.Equal(1.0f, tangents[0].X, 4);
                Assert.Equal(0.0f, tangents[0].Y, 4);
            }
        }
    }
}
