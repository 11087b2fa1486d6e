/*
 * Holds the GPU sort tools: two shader collections, a key/value sorter and a key builder.
 * SortKeyValuePair sorts 8-byte elements in place with a bitonic sort that treats the data as a
 * matrix 512 wide. It sorts along rows and transposes between two ping-pong buffers for the longer
 * merge steps. It then extracts an index table of one uint per element from the sorted data.
 * ZKeyBuilder fills a key/value buffer from positions and a camera transform, using either a known
 * count or a GPU-side count supplied through caller actions. The data must be in the buffer behind
 * WriteKeyBuffer before Sort runs, for example written there by ZKeyBuilder.
 */
using System;
using SeldaVik.Core.Graphics;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System.Diagnostics;
namespace SeldaVik.Graphics.Direct3D11.Algorithms
{
    [ShaderCollection("Bitonic sort", SchaderCollectionStorage.Default)]
    public class SortShaders:IDisposable
    {
        [ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Sort", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource sortShaderLower;

        /// <summary>
        /// Same entry point as sortShaderLower, but compiled with OPERATOR defined as "&gt;=";
        /// Sort(false) selects it.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Sort", ShaderByteCodeType.ComputeShader)]
        [ShaderMacro("OPERATOR", ">=")]
        ComputeShaderResource sortShaderGreater;

        [ShaderDescriptor("/fx/algorithms//sort/bitonic/SortKVP.fx", "CS_Transpose", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource transposeShader;

        /// <summary>
        /// Reads the sorted elements and writes the index table, one uint per element.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//sort/ExtractIndices.fx", "CS", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource extractIndicesShader;

        /// <summary>
        /// Gets the sort function.
        /// </summary>
        public ComputeShaderResource Sort(bool lower)
        {
            return lower ? sortShaderLower : sortShaderGreater;
        }
        /// <summary>
        /// Gets the transpose effect.
        /// </summary>
        public ComputeShaderResource Transpose()
        {
            return transposeShader;
        }
        /// <summary>
        /// Gets the output indices effect.
        /// </summary>
        public ComputeShaderResource ExtractIndices()
        {
            return extractIndicesShader;
        }
        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.sortShaderLower);
            SeldaVik.Core.Utilities.SafeDispose(ref this.sortShaderGreater);
            SeldaVik.Core.Utilities.SafeDispose(ref this.transposeShader);
            SeldaVik.Core.Utilities.SafeDispose(ref this.extractIndicesShader);
        }
    }

    [ShaderCollection("Build key from camera depth", SchaderCollectionStorage.Default)]
    public class ZKeyBuildShaders:IDisposable
    {
        /// <summary>
        /// Build is dispatched with the positions bound. ZKeyBuilder runs Zero or MaxUint over the
        /// whole output first, choosing by lowerThan.
        /// </summary>
        [ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_Build", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource build;

        [ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_Zero", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource zero;

        [ShaderDescriptor("/fx/algorithms//sort/BuildZKey.fx", "CS_MaxUint", ShaderByteCodeType.ComputeShader)]
        ComputeShaderResource maxuint;

        /// <summary>
        /// Get build key-value-pairs.
        /// </summary>
        public ComputeShaderResource Build()
        {
            return build;
        }
        /// <summary>
        /// Get zero compute shader.
        /// </summary>
        public ComputeShaderResource Zero()
        {
            return zero;
        }
        /// <summary>
        /// Get max uint compute shader.
        /// </summary>
        public ComputeShaderResource MaxUint()
        {
            return maxuint;
        }

        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref this.build);
            SeldaVik.Core.Utilities.SafeDispose(ref this.zero);
            SeldaVik.Core.Utilities.SafeDispose(ref this.maxuint);
        }
    }

    /// <summary>
    /// A key value pair sorter based on bitonic sorting.
    /// </summary>
    public class SortKeyValuePair : IDisposable
    {
         /// <summary>
         /// Four uints, 16 bytes. It is written before each transpose and each first-phase sort;
         /// the sort that follows a transpose reuses that transpose's constants.
         /// </summary>
         struct data
        {
            //Level to execute
            public uint level;
            //The level mask
            public uint levelmask;
            //Keys & Values width
            public uint width;
            //Keys & Values height
            public uint height;
        }

        readonly SortShaders sortShaders;
        readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Two ping-pong buffers of maxElements 8-byte elements. pgrid0 holds the input and, after
        /// Sort, the sorted result; pgrid1 holds transposed data only during the merge rounds.
        /// </summary>
        StructuredBufferReadView pgrid0ReadView;
        StructuredBufferReadView pgrid1ReadView;

        StructuredBufferWriteView pgrid0WriteView;
        StructuredBufferWriteView pgrid1WriteView;

        /// <summary>
        /// One uint per element, filled from pgrid0 at the end of Sort.
        /// </summary>
        StructuredBufferReadView indexTableReadView;
        StructuredBufferWriteView indexTableWriteView;

        DynamicConstantBuffer cbuffer;

        /// <summary>
        /// Element capacity of all three buffers, set once in the constructor.
        /// </summary>
        int maxElements;

        /// <summary>
        /// Returns the sorted buffer read view.
        /// </summary>
        public StructuredBufferReadView SortedIndexBuffer
        {
            get
            {
                return indexTableReadView;
            }
        }
        /// <summary>
        /// Returns the read buffer write view.
        /// </summary>
        public StructuredBufferWriteView WriteKeyBuffer
        {
            // Callers write the unsorted data through this view, and Sort sorts that same buffer
            // in place.
            get
            {
                return pgrid0WriteView;
            }
        }
        /// <summary>
        /// Creates a new GPUSorter.
        /// </summary>
        public SortKeyValuePair(Direct3D11GraphicsDevice graphicsDevice, SortShaders sortShaders, int maxElements)
        {
            this.graphicsDevice = graphicsDevice;
            this.maxElements = maxElements;
            this.sortShaders = sortShaders;

            cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // Only the views are kept; each buffer object is disposed when its using block ends.
            using (var structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, sizeof(uint) * 2))
            {
                pgrid0ReadView = structuredBuffer.AcquireReadView();
                pgrid0WriteView = structuredBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            }

            using (var structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, sizeof(uint) * 2))
            {
                pgrid1ReadView = structuredBuffer.AcquireReadView();
                pgrid1WriteView = structuredBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            }

            using (var structuredBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(maxElements, sizeof(uint)))
            {
                indexTableReadView = structuredBuffer.AcquireReadView();
                indexTableWriteView = structuredBuffer.AcquireWriteView(StructuredBufferWriteViewOption.Default);
            }
        }

        /// <summary>
        /// Sorts the specified number of elements.
        /// </summary>
        public void Sort(Direct3D11GraphicsContext graphicsContext, int elementCount, bool lowerThan)
        {

            // elementCount must be a multiple of 512, the row width of the matrix view. The check
            // runs only in debug builds.
            Debug.Assert(elementCount % 512 == 0);

            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            var sort = sortShaders.Sort(lowerThan);
            var transpose = sortShaders.Transpose();

            data data = new data();
            
            // The data is viewed as a matrix 512 wide and elementCount/512 high. For 8192 elements
            // that gives height 16, 16 sort groups of 512, and 16×16 transpose blocks in a 32 by 1
            // grid.
            uint NUM_ELEMENTS = (uint)512;
            uint MATRIX_WIDTH = NUM_ELEMENTS;
            uint MATRIX_HEIGHT = (uint)elementCount / NUM_ELEMENTS;

            int Elements = elementCount;

            int NUM_THREAD_GROUPS1D = Elements / ((int)NUM_ELEMENTS);

            int TRANSPOSE_BLOCK_SIZE = 16;
            int NUM_THREAD_GROUP_X = (int)MATRIX_WIDTH / TRANSPOSE_BLOCK_SIZE;
            int NUM_THREAD_GROUP_Y = (int)MATRIX_HEIGHT / TRANSPOSE_BLOCK_SIZE;

            graphicsContext.SetComputeState(sort);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid0WriteView, 0, 0);

            // First phase: levels 2, 4, …, 512, which is nine dispatches with one group per
            // 512-element row of pgrid0, all in place.
            for (uint level = 2; level <= NUM_ELEMENTS; level <<= 1)
            {
                data.level = level;
                data.levelmask = level;
                data.width = MATRIX_HEIGHT;
                data.height = MATRIX_WIDTH;

                //constants should be written as a single packet / in a single data frame.
                graphicsContext.WriteConstantBuffer<data>(cbuffer, ref data);
                graphicsContext.DispatchX(NUM_THREAD_GROUPS1D);
            }

            // Second phase: one round per doubling from 1024 up to elementCount, so 8192 gives
            // four rounds and 512 gives none. Each round transposes pgrid0 into pgrid1, sorts
            // pgrid1, transposes back into pgrid0 and sorts pgrid0, so the result always ends up
            // in pgrid0.
            for (uint level = (NUM_ELEMENTS << 1); level <= (uint)Elements; level <<= 1)
            {
                graphicsContext.SetComputeState(transpose);

                // For 8192 elements at level 1024, level = 2 and levelmask = (1024 & ~8192) / 512
                // = 2. At level 8192 the mask term is 8192 & ~8192 = 0, so levelmask is 0.
                data.level = level / NUM_ELEMENTS;
                data.levelmask = (level & ~(uint)Elements) / NUM_ELEMENTS;
                data.width = NUM_ELEMENTS;
                data.height = MATRIX_HEIGHT;

                graphicsContext.WriteConstantBuffer<data>(cbuffer, ref data);
                graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid1WriteView, 0, 0);
                graphicsContext.ResourceBindings.AttachBufferReadView(pgrid0ReadView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.DispatchXY(new SharpDX.Size2 (NUM_THREAD_GROUP_X, NUM_THREAD_GROUP_Y));

                graphicsContext.SetComputeState(sort);
                // Runs the sort with the constants just written, while pgrid1 is still bound as
                // write slot 0.
                graphicsContext.DispatchX(NUM_THREAD_GROUPS1D);

                // Read slot 0 holds pgrid0, which is bound for writing next. Direct3D 11 will not
                // keep a buffer bound for reading and writing at once, so it is detached first.
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);

                graphicsContext.SetComputeState(transpose);

                // Constants for the transpose back and the row sort after it: levelmask is the
                // full level, and the group grid is swapped to match the transposed shape.
                data.level = NUM_ELEMENTS;
                data.levelmask = level;
                data.width = MATRIX_HEIGHT;
                data.height = NUM_ELEMENTS;

                graphicsContext.WriteConstantBuffer<data>(cbuffer, ref data);
                graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pgrid0WriteView, 0, 0);
                graphicsContext.ResourceBindings.AttachBufferReadView(pgrid1ReadView, 0, ResourceBindingStageFlags.Compute);
                graphicsContext.DispatchXY(new SharpDX.Size2 (NUM_THREAD_GROUP_Y, NUM_THREAD_GROUP_X));

                graphicsContext.SetComputeState(sort);
                graphicsContext.DispatchX(NUM_THREAD_GROUPS1D);

                // The next round binds pgrid1 for writing, so pgrid1 must leave read slot 0 first.
                graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);


            }


            graphicsContext.SetComputeState(sortShaders.ExtractIndices());

            // Only level changes here, set to the element count; the other fields keep their last
            // written values.
            data.level = (uint)elementCount;
            graphicsContext.WriteConstantBuffer<data>(cbuffer, ref data);

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(indexTableWriteView, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferReadView(pgrid0ReadView, 0, ResourceBindingStageFlags.Compute);
            // One thread per element in groups of 128, reading pgrid0 and writing the index table.
            graphicsContext.DispatchX(elementCount, 128);

            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }

        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref pgrid0ReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref pgrid1ReadView);

            SeldaVik.Core.Utilities.SafeDispose(ref pgrid0WriteView);
            SeldaVik.Core.Utilities.SafeDispose(ref pgrid1WriteView);

            SeldaVik.Core.Utilities.SafeDispose(ref indexTableReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref indexTableWriteView);

            cbuffer.Dispose();
        }
    }

    /// <summary>
    /// Uses the given input to build a key value array.
    /// </summary>
    public class ZKeyBuilder : IDisposable
    {
        /// <summary>
        /// This builder creates the shader collection from the device factory and hands it back to
        /// the factory in Dispose.
        /// </summary>
        readonly ZKeyBuildShaders buildShaders;
        readonly Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// cbufferMatrix holds the transposed camera transform in slot 0. cbufferData holds the
        /// data struct in slot 1 and, in PrepareIndirect, receives the GPU-side count.
        /// </summary>
        DynamicConstantBuffer cbufferMatrix;
        DefaultConstantBuffer cbufferData;

        /// <summary>
        /// Three uints: the number of points to process, a start offset that is always 0 here, and
        /// the capacity of the output view.
        /// </summary>
        struct data
        {
            /// <summary>
            /// Number of elements in input buffer.
            /// </summary>
            public uint ElementCount;
            /// <summary>
            /// Start offset.
            /// </summary>
            public uint StartOffset;
            /// <summary>
            /// Total number of elements on write buffer.
            /// </summary>
            public uint MaxElementCount;
        }

        public ZKeyBuilder(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            this.buildShaders = graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<ZKeyBuildShaders>();
            cbufferMatrix = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<SharpDX.Matrix>();
            cbufferData = graphicsDevice.ResourceFactory.CreateDefaultConstantBuffer<data>();
        }

        /// <summary>
        /// Performs a dispatch to sort the data according to the shaders bound and the input provided,
        /// outputs data to the write buffer view given.
        /// </summary>
        public void BuildTable(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, SharpDX.Matrix cameraTransform, StructuredBufferWriteView kvpWriteView, int elementCount, bool lowerThan)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferData, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferMatrix, 0, ResourceBindingStageFlags.Compute);

            var data = new data()
            {
                ElementCount = (uint)elementCount,
                StartOffset = 0,
                MaxElementCount = (uint)kvpWriteView.ElementCount
            };

            // The matrix is a by-value parameter, so transposing it here leaves the caller's copy
            // unchanged. The transpose matches HLSL's default column-major packing.
            cameraTransform.Transpose();

            graphicsContext.WriteConstantBuffer<SharpDX.Matrix>(cbufferMatrix, ref cameraTransform);
            graphicsContext.WriteConstantBuffer<data>(cbufferData, ref data);

            // The whole output view is filled first: by the MaxUint shader when lowerThan is set,
            // by the Zero shader otherwise. Build then runs over elementCount points. With an
            // 8192-element view and 5000 points, the fill covers 8192 entries and Build covers
            // 5000.
            if (lowerThan)
            {
                graphicsContext.SetComputeState(buildShaders.MaxUint());
            }
            else
            {
                graphicsContext.SetComputeState(buildShaders.Zero());
            }

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(kvpWriteView, 0, 0);
            graphicsContext.DispatchX((int)data.MaxElementCount, 128);

            graphicsContext.SetComputeState(buildShaders.Build());

            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.DispatchX((int)data.ElementCount, 128);


            // Unbinds the positions and the output, so the key buffer can then be read by the
            // sort.
            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }
        /// <summary>
        /// Performs a dispatch to sort the data according to the shaders bound and the input provided,
        /// outputs data to the write buffer view given.
        /// Will overwrite the count buffer with the element count of the input buffer.
        /// </summary>
        public void PrepareIndirect(Direct3D11GraphicsContext graphicsContext, StructuredBufferReadView positionBuffer, SharpDX.Matrix cameraTransform, StructuredBufferWriteView kvpWriteView, bool lowerThan, Action<Direct3D11GraphicsContext, SharpDX.Direct3D11.Buffer> copyActiveCountAction, Action<Direct3D11GraphicsContext> dispatchActiveCountAction)
        {
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferData, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferMatrix, 0, ResourceBindingStageFlags.Compute);

            // ElementCount is 0 on the CPU side. copyActiveCountAction receives this same constant
            // buffer as a raw Buffer so it can place the real count there. That copy must come
            // after this write, or the zero would replace it.
            var data = new data()
            {
                ElementCount = (uint)0,
                StartOffset = 0,
                MaxElementCount = (uint)kvpWriteView.ElementCount
            };

            cameraTransform.Transpose();

            graphicsContext.WriteConstantBuffer<SharpDX.Matrix>(cbufferMatrix, ref cameraTransform);
            graphicsContext.WriteConstantBuffer<data>(cbufferData, ref data);

            copyActiveCountAction(graphicsContext, (SharpDX.Direct3D11.Buffer)cbufferData);

            if (lowerThan)
            {
                graphicsContext.SetComputeState(buildShaders.MaxUint());
            }
            else
            {
                graphicsContext.SetComputeState(buildShaders.Zero());
            }

            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(kvpWriteView, 0, 0);
            // The fill covers the whole view because no point count is known on the CPU here.
            graphicsContext.DispatchX((int)data.MaxElementCount, 128);

            graphicsContext.SetComputeState(buildShaders.Build());

            graphicsContext.ResourceBindings.AttachBufferReadView(positionBuffer, 0, ResourceBindingStageFlags.Compute);
            // The caller issues the Build dispatch itself, with the positions, the output view and
            // both constant buffers still bound.
            dispatchActiveCountAction(graphicsContext);

            graphicsContext.ResourceBindings.DetachResourceReadView(0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
        }
        /// <summary>
        /// Disposes of the cached result.
        /// </summary>
        public void Dispose()
        {
            // The shader collection goes back to the factory that created it instead of being
            // disposed directly.
            graphicsDevice.ShaderCollectionFactory.Release(buildShaders);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferMatrix);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferData);
        }
    }
}
