/*
 * Wraps a Direct3D 11.1 device and its immediate context, and builds in a fixed order the helpers
 * that render code reaches through it: render state presets, geometry factories, shader, resource
 * and query factories, default textures and shaders, and a graphics context. The device is either
 * adopted from the caller or created here, and Dispose releases it only in the second case. Draw
 * commands go through one of five encoders built over the same graphics context, and the record
 * mode plus whether any command observer is registered decide which one is current. BeginRender
 * flushes the shader factory, and EndRender flushes the current command processor. The nested
 * factories create buffers, textures, swap chains, shaders and GPU queries on the shared device.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.DXGI;
using SharpDX.Direct3D11;

using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths;

using SeldaVik.Graphics.Direct3D11.Texture;
using SeldaVik.Graphics.Direct3D11.Queries;
using System.Runtime.InteropServices;

using Device = SharpDX.Direct3D11.Device;
using Device1 = SharpDX.Direct3D11.Device1;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// Owns the device-level objects. A maintainer should create it once with one of the two
    /// constructors, use its factories and CommandEncoder between BeginRender and EndRender, and
    /// call Dispose to release the components it built.
    /// </summary>
    public class Direct3D11GraphicsDevice : IDisposable
    {
        /// <summary>
        /// Starts true and is set to false only by the constructor that adopts an external device,
        /// so Dispose releases the device and context only when this class created them.
        /// </summary>
        private bool disposeDevice = true;

        /// <summary>
        /// Kept so InitComponents can pass it to the shader factory, which is created after the
        /// constructors assign it.
        /// </summary>
        private IShaderByteCodeBuilder shaderByteCodeBuilder;

        private Factory dxgiFactory;
        /// <summary>
        /// In both constructors this is read as the parent of the device's DXGI interface, so it is
        /// the adapter that actually backs the device.
        /// </summary>
        private Adapter dxgiAdapter;
        private Device1 device;
        private DeviceContext1 deviceContext;

        private RenderStatePresets renderStates;
        private GeometryBindingCache geometryBindingCache;
        private GeometryFactory geometryFactory;
        private QuadGeometryFactory quadGeometryFactory;

        private Direct3D11GraphicsContext graphicsContext;
        private Direct3D11ShaderFactory shaderFactory;
        private Direct3D11ShaderCollectionFactory shaderCollectionFactory;
        private Direct3D11ResourceFactory resourceFactory;
        private Direct3D11QueryFactory queryFactory;
        private DefaultTexturesProvider defaultTextures;
        private DefaultShaders defaultShaders;
        private Direct3D11ResourceCache resourceCache;

        public Factory DXGIFactory => dxgiFactory;
        public Adapter DXGIAdapter => dxgiAdapter;

        /// <summary>
        /// Reads the flags the device was created with, so for an adopted device it reflects the
        /// caller's creation flags rather than anything chosen here.
        /// </summary>
        public bool HasBGRASupport => device.CreationFlags.HasFlag(DeviceCreationFlags.BgraSupport);

        public IntPtr NativeDevicePointer { get { return device.NativePointer; } }

        /// <summary>
        /// Adopts a device the caller already created; the caller keeps ownership, which is why
        /// disposeDevice is cleared before anything else runs.
        /// </summary>
        public Direct3D11GraphicsDevice(Factory dxgiFactory, Device1 device, IShaderByteCodeBuilder shaderByteCodeBuilder, GraphicsDeviceConfiguration configuration)
        {
            disposeDevice = false;
            this.dxgiFactory = dxgiFactory;
            this.device = device;

            this.shaderByteCodeBuilder = shaderByteCodeBuilder;

            // The DXGI device interface is needed only to reach the adapter, so it is disposed
            // straight away while the adapter reference is kept.
            using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
            {
                dxgiAdapter = dxgiDevice.GetParent<Adapter>();
            }

            InitComponents(configuration);
        }

        public Direct3D11GraphicsDevice(IShaderByteCodeBuilder shaderByteCodeBuilder, DeviceCreationFlags creationFlags, GraphicsDeviceConfiguration configuration)
        {
            // Direct3D tries the levels in array order, so a device gets 11.1 where the hardware
            // supports it and falls back to 11.0 otherwise; creation throws if neither is
            // available.
            var levels = new[] { FeatureLevel.Level_11_1, FeatureLevel.Level_11_0 };
            var d3DDevice = new Device(DriverType.Hardware, creationFlags, levels);
            // The Device1 wrapper is built from the plain device's native pointer, so both
            // wrappers refer to the same underlying device.
            this.device = new Device1(d3DDevice.NativePointer);

            this.shaderByteCodeBuilder = shaderByteCodeBuilder;

            using (var dxgiDevice = device.QueryInterface<SharpDX.DXGI.Device>())
            {
                dxgiAdapter = dxgiDevice.GetParent<Adapter>();
                // Unlike the adopting constructor, the factory is not supplied here and is taken
                // as the adapter's parent.
                dxgiFactory = dxgiAdapter.GetParent<Factory>();
            }

            InitComponents(configuration);
        }

        /// <summary>
        /// Builds every component in dependency order, so reordering lines here can leave a
        /// component reading a field that is still null.
        /// </summary>
        private void InitComponents(GraphicsDeviceConfiguration configuration)
        {
            // Wraps the immediate context's native pointer as a DeviceContext1 so the graphics
            // context can use the 11.1 interface.
            deviceContext = new DeviceContext1(device.ImmediateContext.NativePointer);

            renderStates = new RenderStatePresets(device);
            geometryBindingCache = new GeometryBindingCache();
            quadGeometryFactory = new QuadGeometryFactory(this);
            geometryFactory = new GeometryFactory(this, geometryBindingCache);

            resourceFactory = new Direct3D11ResourceFactory(this, device);
            queryFactory = new Direct3D11QueryFactory(device);

            shaderFactory = new Direct3D11ShaderFactory(this, shaderByteCodeBuilder, configuration.EnableShaderHotReload);
            resourceCache = new Direct3D11ResourceCache(this);
            // Needs the resource factory's tracker, so the resource factory must be created before
            // this line.
            defaultTextures = new DefaultTexturesProvider(device, resourceFactory.ResourceTracker);

            shaderCollectionFactory = new Direct3D11ShaderCollectionFactory(this, configuration.ShaderCollectionStorage);
            defaultShaders = DefaultShaders.Create(this);
            // RenderStates.Default reads renderStates, which was created at the top of this
            // method.
            graphicsContext = new Direct3D11GraphicsContext(this, deviceContext, RenderStates.Default);

            // All five encoders share the same graphics context, and the reporting ones share the
            // commandObservers list, so observers added later are seen by them without rebuilding
            // anything.
            commandEncoder = new ImmediateGraphicsCommandEncoder(graphicsContext);
            commandEncoderWithReport = new ImmediateGraphicsCommandEncoderWithReport(graphicsContext, commandObservers);
            queuedEncoder = new QueuedGraphicsCommandEncoder(graphicsContext);
            queuedEncoderWithReport = new QueuedGraphicsCommandEncoderWithReport(graphicsContext, commandObservers);
            collectionCommand = new ThreadCollectionCommandEncoderWithReport(graphicsContext, commandObservers);

            // The plain immediate encoder is current after construction regardless of recordMode,
            // until RecordMode changes or an observer is added or removed.
            currentCommandEncoder = commandEncoder;
            currentCommandProcessor = commandEncoder;
        }

        #region Command Encoder

        private ImmediateGraphicsCommandEncoder commandEncoder;
        private ImmediateGraphicsCommandEncoderWithReport commandEncoderWithReport;

        private QueuedGraphicsCommandEncoder queuedEncoder;
        private QueuedGraphicsCommandEncoderWithReport queuedEncoderWithReport;

        private ThreadCollectionCommandEncoderWithReport collectionCommand;

        /// <summary>
        /// Any observer in this list switches the immediate and queued modes to their reporting
        /// encoders; the list is created by the field initializer, so it exists before
        /// InitComponents runs.
        /// </summary>
        private List<IGraphicsCommandObserver> commandObservers = new List<IGraphicsCommandObserver>();

        /// <summary>
        /// Always the same object as currentCommandEncoder, seen through its processor interface,
        /// so EndRender flushes what CommandEncoder recorded.
        /// </summary>
        private IGraphicsCommandProcessor currentCommandProcessor;
        private IGraphicsCommandEncoder currentCommandEncoder;

        private CommandRecordMode recordMode;
        public CommandRecordMode RecordMode
        {
            get { return recordMode; }
            // Setting the current value again does nothing, so the encoder is reselected only when
            // the mode actually changes.
            set
            {
                if (recordMode != value)
                {
                    recordMode = value;
                    SetEncoder();
                }
            }
        }

        /// <summary>
        /// Picks the encoder for the current mode. Example: in Queued mode with no observers
        /// queuedEncoder is current; after AppendCommandReport it becomes queuedEncoderWithReport,
        /// and after removing that observer it returns to queuedEncoder.
        /// </summary>
        private void SetEncoder()
        {
            switch (recordMode)
            {
                case CommandRecordMode.Immediate:
                    if (commandObservers.Count > 0)
                    {
                        currentCommandEncoder = commandEncoderWithReport;
                        currentCommandProcessor = commandEncoderWithReport;
                    }
                    else
                    {
                        currentCommandEncoder = commandEncoder;
                        currentCommandProcessor = commandEncoder;
                    }
                    break;
                case CommandRecordMode.Queued:
                    if (commandObservers.Count > 0)
                    {
                        currentCommandEncoder = queuedEncoderWithReport;
                        currentCommandProcessor = queuedEncoderWithReport;
                    }
                    else
                    {
                        currentCommandEncoder = queuedEncoder;
                        currentCommandProcessor = queuedEncoder;
                    }
                    break;
                // BlockingCollection mode has only a reporting variant, so it is chosen whether or
                // not any observers are registered.
                case CommandRecordMode.BlockingCollection:
                    currentCommandEncoder = collectionCommand;
                    currentCommandProcessor = collectionCommand;
                    break;
                // An unlisted mode leaves the previous encoder and processor in place.
                default:
                    break;
            }
        }

        /// <summary>
        /// Adding the same observer twice stores it twice, so one removal still leaves it
        /// registered and the reporting encoders stay selected.
        /// </summary>
        public void AppendCommandReport(IGraphicsCommandObserver reporter)
        {
            commandObservers.Add(reporter);
            SetEncoder();
        }

        /// <summary>
        /// List.Remove returns false for an observer that is not registered; nothing is removed,
        /// but the encoder is still reselected.
        /// </summary>
        public void RemoveCommandReport(IGraphicsCommandObserver reporter)
        {
            commandObservers.Remove(reporter);
            SetEncoder();
        }

        /// <summary>
        /// Callers should read this each time rather than keep the result, because it changes
        /// whenever the mode or the observer count changes.
        /// </summary>
        public IGraphicsCommandEncoder CommandEncoder { get { return currentCommandEncoder; } }

        #endregion

        public void BeginRender()
        {
            shaderFactory.Flush();
        }
        /// <summary>
        /// Only the processor current at this moment is flushed, so switching RecordMode between
        /// BeginRender and EndRender leaves the earlier encoder's pending commands unflushed.
        /// </summary>
        public void EndRender()
        {
            currentCommandProcessor.Flush();
        }

        public RenderStatePresets RenderStates { get { return renderStates; } }
        public GeometryBindingCache GeometryBindingCache { get { return geometryBindingCache; } }
        public Direct3D11GraphicsContext GraphicsContext { get { return graphicsContext; } }
        public GeometryFactory GeometryFactory { get { return geometryFactory; } }
        public QuadGeometryFactory QuadGeometryFactory { get { return quadGeometryFactory; } }

        public Direct3D11ShaderFactory ShaderFactory { get { return shaderFactory; } }
        public Direct3D11ResourceCache ResourceCache { get { return resourceCache; } }
        public Direct3D11ShaderCollectionFactory ShaderCollectionFactory { get { return shaderCollectionFactory; } }
        public DefaultTexturesProvider DefaultTextures { get { return defaultTextures; } }
        public DefaultShaders DefaultShaders { get { return defaultShaders; } }

        /// <summary>
        /// Each call returns a new context built from the given shader signature, sharing the
        /// device-wide binding cache.
        /// </summary>
        public GeometryBindingContext CreateGeometryBindingContext(byte[] shaderSignature)
        {
            return new GeometryBindingContext(device, shaderSignature, geometryBindingCache);
        }

        /// <summary>
        /// Returns the wrapped Device1 as its base Device type; after Dispose has released an owned
        /// device, this returns null.
        /// </summary>
        public static explicit operator Device(Direct3D11GraphicsDevice device)
        {
            return device.device;
        }

        /// <summary>
        /// Components built on the device are released before the device itself. Each component is
        /// disposed once, and its field is then set to null so a second Dispose call skips it.
        /// </summary>
        public void Dispose()
        {
            if(renderStates != null)
            {
                renderStates.Dispose();
                renderStates = null;
            }

            if (resourceCache != null)
            {
                resourceCache.Dispose();
                resourceCache = null;
            }

            if (defaultTextures != null)
            {
                defaultTextures.Dispose();
                defaultTextures = null;
            }
            
            if (shaderCollectionFactory != null)
            {
                shaderCollectionFactory.Dispose();
                shaderCollectionFactory = null;
            }

            collectionCommand.Dispose();

            if (resourceFactory != null)
            {
                resourceFactory.Dispose();
                resourceFactory = null;
            }
            
            // An adopted device is left untouched here, so the caller has to release it and its
            // context.
            if (device != null && disposeDevice)
            {
                // Clears bound state and flushes queued work so the context holds no references to
                // pipeline objects when it is released.
                deviceContext.ClearState();
                deviceContext.Flush();
                deviceContext.Dispose(); //This is probably redundant but just to make sure everything is cleaned due to potential optimization changes...
                device.Dispose();
                device = null;
            }
        }

        public Direct3D11QueryFactory Queries => queryFactory;

        /// <summary>
        /// Each method builds a new query on the device; nothing here keeps a reference to the
        /// returned query.
        /// </summary>
        public class Direct3D11QueryFactory
        {
            Device device;
            public Direct3D11QueryFactory(Device device)
            {
                this.device = device;
            }

            public DisjointQuery CreateDisjoint()
            {
                return new DisjointQuery(device);
            }

            public TimestampQuery CreateTimestamp()
            {
                return new TimestampQuery(device);
            }

            public SingleTimeRangeQuery CreateTimeRange()
            {
                return new SingleTimeRangeQuery(device);
            }

            public PipelineStatisticsQuery CreatePipelineStats()
            {
                return new PipelineStatisticsQuery(device);
            }

            public OcclusionQuery CreateOcclusion()
            {
                return new OcclusionQuery(device);
            }
        }

        public Direct3D11ResourceFactory ResourceFactory => resourceFactory;

        /// <summary>
        /// Creates GPU resources on the shared device and registers most of them with one
        /// ResourceTracker, which is also handed to the default textures provider.
        /// </summary>
        public class Direct3D11ResourceFactory : IDisposable
        {
            Direct3D11GraphicsDevice graphicsDevice;
            Device device;
            DynamicConstantBuffer smallConstantBuffer;

            private ResourceTracker resourceTracker = new ResourceTracker();

            public ResourceTracker ResourceTracker { get { return resourceTracker; } }

            public Direct3D11ResourceFactory(Direct3D11GraphicsDevice graphicsDevice, Device device)
            {
                this.graphicsDevice = graphicsDevice;
                this.device = device;

                // A single 256-byte dynamic constant buffer created up front and exposed through
                // SmallConstantBuffer, so small per-call data can reuse it instead of allocating a
                // buffer.
                smallConstantBuffer = DynamicConstantBuffer.Create(device, resourceTracker, 256);
            }

            public DynamicConstantBuffer SmallConstantBuffer => smallConstantBuffer;

            public ImmutableConstantBuffer CreateImmutableConstantBuffer<T>(T data) where T : struct
            {
                return ImmutableConstantBuffer.Create(device, resourceTracker, data);
            }

            public ImmutableConstantBuffer CreateImmutableConstantBuffer<T>(ref T data) where T : struct
            {
                return ImmutableConstantBuffer.Create(device, resourceTracker, data);
            }

            public DynamicConstantBuffer CreateDynamicConstantBuffer<T>() where T : struct
            {
                return DynamicConstantBuffer.Create<T>(device, resourceTracker);
            }

            public DynamicConstantBuffer CreateDynamicConstantBuffer(int size)
            {
                return new DynamicConstantBuffer(device, resourceTracker, size, IntPtr.Zero, 0);
            }


            public DynamicConstantBuffer CreateDynamicConstantBuffer(int size, IntPtr initialData)
            {
                return new DynamicConstantBuffer(device, resourceTracker, size, initialData, 0);
            }

            public DynamicConstantBufferWithData<T> CreateDynamicConstantBufferWithData<T>(int defaultBindSlot, ResourceBindingStageFlags defaultBindStages) where T : struct
            {
                return new DynamicConstantBufferWithData<T>(device, resourceTracker, defaultBindSlot, defaultBindStages);
            }

            public DefaultConstantBuffer CreateDefaultConstantBuffer(int size)
            {
                return new DefaultConstantBuffer(device, resourceTracker, size);
            }

            /// <summary>
            /// The size is the marshalled size of T; for example, a struct of four floats gives 16
            /// bytes.
            /// </summary>
            public DefaultConstantBuffer CreateDefaultConstantBuffer<T>() where T : struct
            {
                return CreateDefaultConstantBuffer(Marshal.SizeOf<T>());
            }

            public UnmanagedDynamicConstantBuffer CreateUnmanagedConstantBuffer(int size, int defaultSlot, ResourceBindingStageFlags defaultBindStages)
            {
                return new UnmanagedDynamicConstantBuffer(device, resourceTracker, size, defaultSlot, defaultBindStages);
            }

            public WritableVertexBuffer CreateWritableVertexBuffer(int vertexSize, int vertexCount)
            {
                return new WritableVertexBuffer(device, resourceTracker, vertexSize, vertexCount);
            }

            public ImmutableVertexBuffer CreateImmutableVertexBuffer(int vertexSize, int vertexCount, IntPtr initialData)
            {
                return new ImmutableVertexBuffer(device, resourceTracker, initialData, vertexSize, vertexCount);
            }

            public DynamicVertexBuffer CreateDynamicVertexBuffer(int vertexSize, int vertexCount)
            {
                return new DynamicVertexBuffer(device, vertexSize, vertexCount);
            }

            public DynamicVertexBuffer CreateDynamicVertexBuffer<T>(int vertexCount) where T : struct
            {
                return DynamicVertexBuffer.Create<T>(device, vertexCount);
            }

            /// <summary>
            /// A null array throws on Length, and an empty one throws when the overload it calls
            /// takes the address of element 0.
            /// </summary>
            public ImmutableIndexBuffer CreateImmutableIndexBuffer(int[] initialData)
            {
                return CreateImmutableIndexBuffer(initialData, initialData.Length);
            }

            /// <summary>
            /// The array is pinned only while the constructor runs, so the index data has to be
            /// read before that call returns. Passing true marks the data as 32-bit indices.
            /// </summary>
            public ImmutableIndexBuffer CreateImmutableIndexBuffer(int[] initialData, int indexCount)
            {
                unsafe
                {
                    fixed (int* dataPointer = &initialData[0])
                    {
                        return new ImmutableIndexBuffer(device, resourceTracker, new IntPtr(dataPointer), indexCount, true);
                    }
                }
            }

            /// <summary>
            /// The Int3 array is read as 32-bit indices, hence largeFormat true; indexCount is
            /// passed as given rather than derived from the array length.
            /// </summary>
            public ImmutableIndexBuffer CreateImmutableIndexBuffer(Int3[] initialData, int indexCount)
            {
                unsafe
                {
                    fixed (Int3* dataPointer = &initialData[0])
                    {
                        return new ImmutableIndexBuffer(device, resourceTracker, new IntPtr(dataPointer), indexCount, true);
                    }
                }
            }

            /// <summary>
            /// Short elements are 16-bit indices, so largeFormat is false here.
            /// </summary>
            public ImmutableIndexBuffer CreateImmutableIndexBuffer(short[] initialData, int indexCount)
            {
                unsafe
                {
                    fixed (short* dataPointer = &initialData[0])
                    {
                        return new ImmutableIndexBuffer(device, resourceTracker, new IntPtr(dataPointer), indexCount, false);
                    }
                }
            }

            public ImmutableIndexBuffer CreateImmutableIndexBuffer(IntPtr initialData, int indexCount, bool largeFormat)
            {
                return new ImmutableIndexBuffer(device, resourceTracker, initialData, indexCount, largeFormat);
            }

            public ImmutableRawBuffer CreateImmutableRawBuffer(int size, IntPtr initialData, RawBufferBinding binding)
            {
                return new ImmutableRawBuffer(device, resourceTracker, initialData, size, binding);
            }

            public WriteableRawBuffer CreateWriteableRawBuffer(int size, RawBufferBinding binding, DataStream initialData)
            {
                return new WriteableRawBuffer(device, resourceTracker, size, binding, initialData);
            }

            public WriteableRawBuffer CreateWriteableRawBuffer<T>(int elementCount, RawBufferBinding binding, DataStream initialData) where T : struct
            {
                // The byte size is element size times count, for example a 16-byte struct and 100
                // elements give 1600; this is plain int arithmetic and wraps on overflow in an
                // unchecked context.
                return new WriteableRawBuffer(device, resourceTracker, Utilities.SizeOf<T>() * elementCount, binding, initialData);
            }

            public DynamicRawBuffer CreateDynamicRawBuffer(int size)
            {
                return new DynamicRawBuffer(device, resourceTracker, size, new RawBufferBinding(RawBufferReadFlags.ShaderView, RawBufferWriteMode.Readonly));
            }

            public ImmutableStructuredBuffer CreateImmutableStructuredBuffer(int elementSize, int elementCount, IntPtr initialData)
            {
                return new ImmutableStructuredBuffer(device, resourceTracker, initialData, elementSize, elementCount);
            }

            public ImmutableStructuredBuffer CreateImmutableStructuredBuffer<T>(T[] data) where T : struct
            {
                return ImmutableStructuredBuffer.CreateFromArray(device, resourceTracker, data, data.Length);
            }

            public ImmutableStructuredBuffer CreateImmutableStructuredBuffer<T>(T[] data, int elementCount) where T : struct
            {
                return ImmutableStructuredBuffer.CreateFromArray(device, resourceTracker, data, elementCount);
            }

            public DefaultStructuredBuffer CreateDefaultStructuredBuffer<T>(int elementCount) where T : struct
            {
                return DefaultStructuredBuffer.Create<T>(device, resourceTracker, elementCount);
            }

            public DynamicStructuredBuffer CreateDynamicStructuredBuffer<T>(int elementCount) where T : struct
            {
                return DynamicStructuredBuffer.Create<T>(device, resourceTracker, elementCount);
            }

            public DynamicStructuredBuffer CreateDynamicStructuredBuffer(int elementCount, int elementSize)
            {
                return new DynamicStructuredBuffer(device, resourceTracker, elementSize, elementCount);
            }

            public WriteableStructuredBuffer CreateWriteableStructuredBuffer<T>(int elementCount)  where T : struct
            {
                return CreateWriteableStructuredBuffer(elementCount, Utilities.SizeOf<T>());
            }

            public WriteableStructuredBuffer CreateWriteableStructuredBuffer(int elementCount, int elementSize)
            {
                return new WriteableStructuredBuffer(device, resourceTracker, elementSize, elementCount);
            }

            public StagingBuffer CreateStagingBuffer(int size)
            {
                return new StagingBuffer(device, size);
            }

            /// <summary>
            /// The staging texture is derived from the view's parent texture, not from this
            /// factory's device.
            /// </summary>
            public StagingTexture2d CreateStagingTexture(Texture2dReadView inputTexture)
            {
                return StagingTexture2d.FromTexture(inputTexture.ParentTexture);
            }

            public StagingTexture2d CreateStagingTexture(Size2 size, Format format)
            {
                return StagingTexture2d.Create(device, size, format);
            }

            /// <summary>
            /// Example: sampleCount One with generateMips false gives a single-mip target. Any
            /// other sample count takes the MSAA path, where generateMips and allowUavAccess are
            /// ignored.
            /// </summary>
            public RenderTarget2d CreateRenderTarget(Size2 size, Format format, bool generateMips, MsaaSampleCount sampleCount, bool allowUavAccess = false)
            {
                if (sampleCount == MsaaSampleCount.One)
                {
                    if (generateMips)
                    {
                        return RenderTarget2d.WithFullMip(graphicsDevice, size, format, allowUavAccess);
                    }
                    else
                    {
                        return RenderTarget2d.SingleMip(graphicsDevice, size, format, allowUavAccess);
                    }
                }
                else
                {
                    return RenderTarget2d.WithMsaa(graphicsDevice, size, sampleCount, format);
                }
            }
                        

            /// <summary>
            /// Always single-sampled with UAV access enabled; only the mip choice varies.
            /// </summary>
            public RenderTarget2d CreateRenderTargetWithUavAccess(Size2 size, Format format, bool generateMips)
            {
                if (generateMips)
                {
                    return RenderTarget2d.WithFullMip(graphicsDevice, size, format, true);
                }
                else
                {
                    return RenderTarget2d.SingleMip(graphicsDevice, size, format, true);
                }
            }

            public RenderTarget2d CreateRenderTargetArray(Size2 size, int sliceCount, Format format, bool generateMipChain)
            {
                return RenderTarget2d.Array(graphicsDevice, size, sliceCount, format, false, generateMipChain);
            }

            public RenderTargetCube CreateRenderTargetCube(int size, Format format, bool generateMipChain)
            {
                if (generateMipChain)
                    return RenderTargetCube.WithFullMip(device, resourceTracker, size, format);
                else
                    return RenderTargetCube.SingleMip(device, resourceTracker, size, format);
            }

            public RenderTarget3d CreateVolumeRenderTarget(Size2 size, int depth, Format format, bool allowUAVAccess)
            {
                return RenderTarget3d.SingleMip(device, resourceTracker, size, depth, format, allowUAVAccess);
            }

            /// <summary>
            /// The Int3 is split into a 2D size and a depth; for example, (64, 32, 16) gives a
            /// 64×32 target with depth 16.
            /// </summary>
            public RenderTarget3d CreateVolumeRenderTarget(Int3 size, Format format, bool allowUAVAccess)
            {
                return RenderTarget3d.SingleMip(device, resourceTracker, new Size2(size.X, size.Y), size.Z, format, allowUAVAccess);
            }

            public RenderTarget3d CreateVolumeRenderTargetWithMips(Size2 size, int depth, Format format, bool allowUAVAccess)
            {
                return RenderTarget3d.WithFullMip(device, resourceTracker, size, depth, format, allowUAVAccess);
            }

            public DepthStencil2d CreateDepthStencil(Size2 size, DepthFormat depthFormat, MsaaSampleCount sampleCount)
            {
                return DepthStencil2d.CreateReadWriteMsaa(device, resourceTracker, size, depthFormat, sampleCount);
            }

            public WriteableTexture3d CreateWriteableVolume(Size2 size, int depth, Format format)
            {
                return WriteableTexture3d.SingleMip(device, resourceTracker, size, depth, format);
            }

            /// <summary>
            /// Same split as the Int3 volume target overload: X and Y become the slice size, and Z
            /// becomes the depth.
            /// </summary>
            public WriteableTexture3d CreateWriteableVolume(Int3 volumeSize, Format format)
            {
                return WriteableTexture3d.SingleMip(device, resourceTracker, new Size2(volumeSize.X, volumeSize.Y), volumeSize.Z, format);
            }

            public DynamicTexture1d CreateDynamicTexture1d(int width, Format format)
            {
                return DynamicTexture1d.SingleArray(device, resourceTracker, width, format);
            }

            /// <summary>
            /// The texture wrapper is disposed when the using block ends, right after the view is
            /// built from it. Only the view is returned, so it is the handle callers keep.
            /// </summary>
            public Texture1dReadView CreateImmutableTexture1d(int width, Format format, DataStream dataStream)
            {
                using (var texture1d = ImmutableTexture1d.SingleArray(device, resourceTracker, width, format, dataStream))
                {
                    return new Texture1dReadView(texture1d, resourceTracker);
                }
            }

            public Texture1dReadView CreateImmutableTexture1dArray(int width, int pixelSize, Format format, params DataStream[] dataStream)
            {
                using (var texture1d = ImmutableTexture1d.Array(device, resourceTracker, width, pixelSize, format, dataStream))
                {
                    return new Texture1dReadView(texture1d, resourceTracker);
                }
            }

            public Texture3dReadView CreateImmutableTexture3d(Int3 size, Format format, DataBox dataBox)
            {
                using (var texture3d = ImmutableTexture3d.SingleArray(device, resourceTracker, size, format, dataBox))
                {
                    return new Texture3dReadView(texture3d, resourceTracker);
                }
            }

            public Texture2dReadView LoadTexture2dFromFile(string path, bool generateMips)
            {
                return DirectXTexLib.LoadFromFile(device, resourceTracker, path, generateMips);
            }

            public Texture2dReadView LoadTexture2dFromMemory(byte[] data, bool generateMips)
            {
                return LoadTexture2dFromMemory(data, data.Length, generateMips);
            }

            /// <summary>
            /// dataSize may be smaller than the array, to load from a prefix of it; the array is
            /// pinned only for the load call, and an empty array throws on element 0.
            /// </summary>
            public Texture2dReadView LoadTexture2dFromMemory(byte[] data, int dataSize, bool generateMips)
            {
                unsafe
                {
                    fixed (byte* dataPointer = &data[0])
                    {
                        return DirectXTexLib.LoadTexture2dFromMemory(device, resourceTracker, new IntPtr(dataPointer), dataSize, generateMips);
                    }
                }
            }

            public Texture2dReadView LoadTexture2dFromMemory(IntPtr dataPointer, int dataSize, bool generateMips)
            {
                return DirectXTexLib.LoadTexture2dFromMemory(device, resourceTracker, dataPointer, dataSize, generateMips);
            }

            public Texture3dReadView LoadTexture3dFromMemory(IntPtr dataPointer, int dataSize)
            {
                return DirectXTexLib.LoadTexture3dFromMemory(device, resourceTracker, dataPointer, dataSize, false);
            }

            public Texture1dReadView LoadTexture1dFromMemory(IntPtr dataPointer, int dataSize)
            {
                return DirectXTexLib.LoadTexture1dFromMemory(device, resourceTracker, dataPointer, dataSize, false);
            }

            /// <summary>
            /// Loads every file in the folder, without recursing, as a 2D texture. Files that fail
            /// to load are skipped silently by the empty catch. Example: with five files of which
            /// two fail, the three successes fill slots 0 to 2 and SliceCount becomes 3.
            /// </summary>
            public Spread<Texture2dReadView> LoadFromFolder(String path, bool mips = true)
            {
                int finalTextureCount = 0;
                var fileNames = Directory.GetFiles(path);
                Spread<Texture2dReadView> gpuTextures = new Spread<Texture2dReadView>(fileNames.Length);

                for (int i = 0; i < fileNames.Length; i++)
                {
                    try
                    {
                        var diffuseTexture = LoadTexture2dFromFile(fileNames[i], mips);
                        // The index advances only after a successful load, so textures stay packed
                        // at the front with no gaps left by failed files.
                        gpuTextures[finalTextureCount++] = diffuseTexture;
                    }
                    catch { }
                }

                gpuTextures.SliceCount = finalTextureCount;
                return gpuTextures;
            }

            public ImmutableTexture2d CreateImmutableTexture2d(Size2 size, Format format, DataRectangle dataRectangle)
            {
                return ImmutableTexture2d.SingleSlice(device, resourceTracker, size, format, dataRectangle);
            }

            public SwapChainTexture2d CreateSwapchainFromhandle(IntPtr outputHandle, MsaaSampleCount sampleCount, bool flipSequential, bool preferBgra)
            {
                return SwapChainTexture2d.FromHandle(device, outputHandle, sampleCount, flipSequential, preferBgra);
            }

            public SwapChainTexture2d CreateSwapchainForCompositor(IntPtr outputHandle, Size2 size, bool enableAlphaBlending)
            {
                return SwapChainTexture2d.CreateForComposition(device, size, enableAlphaBlending);
            }

            public SwapchainWithDirect2DSupport CreateSwapchainWithDirect2DSupport(Direct3D11GraphicsDevice device, IntPtr outputHandle, SharpDX.Direct2D1.DeviceContext d2dContext, bool flipSequential)
            {
                return new SwapchainWithDirect2DSupport(device, outputHandle, d2dContext, flipSequential);
            }

            /// <summary>
            /// Each shader method builds the native shader from the bytecode on this device and
            /// wraps it in a resource registered with the tracker.
            /// </summary>
            public VertexShaderResource CreateVertexShader(ShaderByteCode byteCode)
            {
                return new VertexShaderResource(new VertexShader(device, byteCode.Data), resourceTracker);
            }

            public DomainShaderResource CreateDomainShader(ShaderByteCode byteCode)
            {
                return new DomainShaderResource(new DomainShader(device, byteCode.Data), resourceTracker);
            }

            public HullShaderResource CreateHullShader(ShaderByteCode byteCode)
            {
                return new HullShaderResource(new HullShader(device, byteCode.Data), resourceTracker);
            }

            public GeometryShaderResource CreateGeometryShader(ShaderByteCode byteCode)
            {
                return new GeometryShaderResource(new GeometryShader(device, byteCode.Data), resourceTracker);
            }

            public PixelShaderResource CreatePixelShader(ShaderByteCode byteCode)
            {
                return new PixelShaderResource(new PixelShader(device, byteCode.Data), resourceTracker);
            }

            public ComputeShaderResource CreateComputeShader(ShaderByteCode byteCode)
            {
                return new ComputeShaderResource(new ComputeShader(device, byteCode.Data), resourceTracker);
            }

            /// <summary>
            /// Releases only the shared small constant buffer; buffers and textures handed out by
            /// this factory are not released here.
            /// </summary>
            public void Dispose()
            {
                smallConstantBuffer.Dispose();
            }
        }
    }
}
