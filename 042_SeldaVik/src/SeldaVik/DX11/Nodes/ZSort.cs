/*
 * Builds a lookup table of particle indices ordered by a key computed from each particle's
 * position and the active camera's view matrix, sorted on the GPU with a bitonic sort. Each Update
 * first updates the connected particle system. It then sizes two 8-byte key buffers and a 4-byte
 * index buffer to the particle count and runs three compute stages: a pass writing one key per
 * particle, the Sort method, and a pass extracting indices from the sorted keys. The counter
 * buffer holds the particle count and is rebuilt with the other buffers only when that count
 * changes. Without a connected particle system Update returns early and leaves the previous
 * buffers untouched.
 */
#region Using Statements

using SeldaVik.API;
using SeldaVik.API.DX11; // AutoBinding
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime;
using System;
using System.Linq;

using SVector2 = SharpDX.Vector2;
using SVector3 = SharpDX.Vector3;
using SVector4 = SharpDX.Vector4;
using SMatrix = SharpDX.Matrix;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using SharpDX.DXGI;

using EvveTo.Particles;
using SharpDX;

#endregion Using Statements

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "ZSort",
        Category = "LookupTable",
        SubCategory = "",
        SystemName = "flt.dx11.sg.lookuptable.zsort")]
    public class ZSort : ISceneGraphNodeInstance, ILookupTableObject
    {
        #region Fields

        private ISceneGraphNodeContainer container;
        /// <summary>
        /// Upstream particle system; Update does nothing unless one is connected.
        /// </summary>
        private GenericHandler<IParticleSystemObject> particles;
        /// <summary>
        /// When true, the sort passes use the BitonicSortReverse technique instead of BitonicSort.
        /// </summary>
        private INodeParameter<bool> reverse;

        private DX11StructuredBuffer indexBuffer;
        /// <summary>
        /// Buffers of 8 bytes per particle: pgrid0 holds the keys and finally the sorted result,
        /// and pgrid1 receives the transposed data during the larger sort levels.
        /// </summary>
        private DX11StructuredBuffer pgrid0, pgrid1;
        private DX11RawBuffer countBuffer;

        /// <summary>
        /// Loaded once in AssignContainer and released in Dispose.
        /// </summary>
        private EffectInstance buildKVPShader, sortshader, extractIndicesShader;

        #endregion Fields

        #region ILookupTableObject

        public DX11StructuredBuffer LookupTable { get { return indexBuffer; } }

        public DX11RawBuffer LookupCounterBuffer
        {
            get
            {
                return countBuffer;
            }
        }

        public bool CustomCounter { get { return true; } }

        #endregion ILookupTableObject

        #region ISceneGraphNodeInstance

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.reverse = container.CreateParameter<bool>("Reverse", false);

            this.container.BindInterface<ILookupTableObject>(this);
            this.particles =
                new GenericHandler<IParticleSystemObject>(this.container, null);

            this.sortshader = EffectManager.Instance.GetInstance(container.RenderDevice, "misc.sort.SortKVP");
            this.buildKVPShader = EffectManager.Instance.GetInstance(container.RenderDevice, "misc.sort.BuildPositionKey");
            this.extractIndicesShader = EffectManager.Instance.GetInstance(container.RenderDevice, "misc.sort.ExtractIndices");
        }

        public void Dispose()
        {
            if (indexBuffer != null)
            {
                this.indexBuffer.Dispose();
                this.indexBuffer = null;
                this.countBuffer.Dispose();
                this.countBuffer = null;
            }
            // The shaders are released unconditionally, so Dispose assumes AssignContainer has
            // run.
            this.sortshader.Dispose();
            this.buildKVPShader.Dispose();
            this.extractIndicesShader.Dispose();

            // pgrid1 is always created with pgrid0, so one check covers both.
            if (pgrid0 != null)
            {
                pgrid0.Dispose();
                pgrid1.Dispose();
            }
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // hoping this doesnt update if not connected
            // other nodes may require evaluation too...
            if (this.particles.HasInterface)
                particles.Interface.Update(parent, settings);
            else
                return;

            var pc = this.particles.Interface.Particles;
            // Every buffer size and dispatch below follows this count.
            int ecount = pc.ReaderContext.ParticleCount;

            if (pgrid0 != null)
            {
                // A changed particle count releases all four buffers so they are recreated at the
                // new size; an unchanged count keeps them across frames.
                if (this.pgrid0.ElementCount != ecount)
                {
                    pgrid0.Dispose();
                    this.pgrid0 = null;
                    pgrid1.Dispose();
                    this.pgrid1 = null;

                    this.indexBuffer.Dispose();
                    this.indexBuffer = null;
                    this.countBuffer.Dispose();
                    this.countBuffer = null;
                }
            }

            if ((pgrid0 == null))
            {
                pgrid0 =
                    DX11StructuredBuffer.CreateWriteable(this.container.RenderDevice, ecount, 8, eDxBufferMode.Default);
                pgrid1 =
                    DX11StructuredBuffer.CreateWriteable(this.container.RenderDevice, ecount, 8, eDxBufferMode.Default);

                indexBuffer =
                DX11StructuredBuffer.CreateWriteable(
                    container.RenderDevice, ecount,
                    4, eDxBufferMode.Default);

                // counter
                DataStream stream = new DataStream(16, true, true);
                // The counter holds ecount, the number of table entries.
                stream.Write<int>(ecount);
                stream.Position = 0;

                countBuffer =
                DX11RawBuffer.CreateImmutable(
                container.RenderDevice, stream,
                new RawBufferBindings(false, false,
                    eRawBufferWriteMode.None));
                stream.Dispose();
            }

            this.buildKVPShader.SetBySemantic("POSITIONBUFFER", pc.ReaderContext.GetShaderView(ParticleAttribute.Position));
            this.buildKVPShader.SetBySemantic("RWKEYBUFFER", this.pgrid0.UnorderedView);
            // The key depends on the active camera's view, so this pass runs on every Update even
            // when the particle count is unchanged.
            this.buildKVPShader.SetByName("tV", settings.ActiveCamera.View);
            this.buildKVPShader.SetByName("StartOffset", 0);
            this.buildKVPShader.SetByName("ElementCount", ecount);

            buildKVPShader.ApplyPass(container.RenderContext, 0);
            // Keys must exist before sorting; CleanUpCS runs between stages so a buffer written
            // through its unordered view can be bound as input to the next stage.
            container.RenderContext.DispatchX(ecount, 64);
            // cleanup output
            container.RenderContext.CleanUpCS();

            // Sort pass
            Sort(container.RenderContext, ecount);

            // finally extract indices
            this.extractIndicesShader.SetBySemantic("KEYBUFFER", this.pgrid0.ShaderView);
            // Reads the sorted keys from pgrid0, where Sort leaves its result.
            this.extractIndicesShader.SetBySemantic("RWINDEXBUFFER", this.indexBuffer.UnorderedView);
            this.extractIndicesShader.SetByName("ElementCount", ecount);
            extractIndicesShader.ApplyPass(container.RenderContext, 0);
            container.RenderContext.DispatchX(ecount, 64);
            // cleanup output
            container.RenderContext.CleanUpCS();

            // done
        }

        #endregion ISceneGraphNodeContainer

        #region Dx11 Sort / CLR says its not fast enough
        /// <summary>
        /// Bitonic sort over pgrid0 treated as a matrix 512 wide: rows are sorted directly up to
        /// the block size, and each larger level transposes, sorts, transposes back and sorts
        /// again, ending in pgrid0.
        /// </summary>
        private void Sort(RenderContext context, int cnt)
        {
            // Set up constant variables
            string techname = reverse.Value ? "BitonicSortReverse" : "BitonicSort";
            sortshader.SelectTechnique(techname);

            uint TARGET_THREADS = 512;
            uint BLOCK_SIZE = TARGET_THREADS;
            // checked makes a negative count throw OverflowException instead of wrapping to a huge
            // unsigned value.
            uint ELEMENTS = checked((uint)cnt);

            uint MIN_MATRIX_WIDTH = TARGET_THREADS;
            uint BUCKET_WIDTH = BLOCK_SIZE;
            // With 262144 elements, BUCKET_HEIGHT and MATRIX_WIDTH are both 262144 / 512 = 512.
            uint BUCKET_HEIGHT = ELEMENTS / BLOCK_SIZE;
            uint MATRIX_HEIGHT = TARGET_THREADS;
            uint MATRIX_WIDTH = ELEMENTS / TARGET_THREADS;

            // transpose uses 16x16 image 
            const uint DIRECT_CS_TRANSPOSE_BLOCK_SIZE = 16;

            // ***************************************** //
            //         SETUP MAXTRIX
            // ***************************************** //

            // Sort the data
            // First sort the rows for the levels <= to the block size
            for (uint level = 2; level <= BLOCK_SIZE; level <<= 1)
            {
                // The loop runs for levels 2, 4, ..., 512, nine passes; LEVEL and LEVELMASK are
                // equal here, and each pass dispatches ELEMENTS / BLOCK_SIZE groups, 512 for
                // 262144 elements.
                sortshader.SetBySemantic("LEVEL", level);
                sortshader.SetBySemantic("LEVELMASK", level);
                sortshader.SetBySemantic("WIDTH", BUCKET_HEIGHT);
                sortshader.SetBySemantic("HEIGHT", BUCKET_WIDTH);

                sortshader.SetBySemantic("RWBUFFER", this.pgrid0.UnorderedView);
                sortshader.ApplyPass(context, 0);

                context.Context.Dispatch(Convert.ToInt32(ELEMENTS / BLOCK_SIZE), 1, 1);
            }

            // cleanup output
            container.RenderContext.CleanUpCS();

            // ***************************************** //
            //         SORT MAXTRIX
            // ***************************************** //

            // Then sort the rows and columns for the levels > than the block size
            // Transpose. Sort the Columns. Transpose. Sort the Rows.
            for (uint level = (BLOCK_SIZE << 1); level <= ELEMENTS; level <<= 1)
            {
                // Transpose the data from buffer 1 into buffer 2
                sortshader.SelectTechnique("TransposeMatrix");

                sortshader.SetBySemantic("LEVEL", (level / BLOCK_SIZE));
                // For 262144 elements, level 1024 gives LEVEL 2 and LEVELMASK (1024 & ~262144) /
                // 512 = 2, while the final level 262144 gives LEVEL 512 and LEVELMASK 0.
                sortshader.SetBySemantic("LEVELMASK", (level & ~ELEMENTS) / BLOCK_SIZE);
                sortshader.SetBySemantic("WIDTH", BUCKET_WIDTH);
                sortshader.SetBySemantic("HEIGHT", BUCKET_HEIGHT);

                sortshader.SetBySemantic("RWBUFFER", this.pgrid1.UnorderedView);
                sortshader.SetBySemantic("INPUTBUFFER", this.pgrid0.ShaderView);

                sortshader.ApplyPass(context, 0);

                // One group per 16 x 16 tile: with 262144 elements that is 512 / 16 = 32 by 32
                // groups.
                context.Context.Dispatch(Convert.ToInt32(MIN_MATRIX_WIDTH / DIRECT_CS_TRANSPOSE_BLOCK_SIZE), Convert.ToInt32(MATRIX_WIDTH / DIRECT_CS_TRANSPOSE_BLOCK_SIZE), 1);

                // Sort the transposed column data
                sortshader.SelectTechnique(techname);

                // No constants are set before this sort pass, so it runs with those last set for
                // the transpose, including pgrid1 as RWBUFFER, and sorts the transposed data in
                // place.
                sortshader.ApplyPass(context, 0);

                context.Context.Dispatch(Convert.ToInt32(ELEMENTS / BLOCK_SIZE), 1, 1);

                // cleanup output
                container.RenderContext.CleanUpCS();

                // Transpose the data from buffer 2 back into buffer 1
                sortshader.SelectTechnique("TransposeMatrix");

                // Pass settings
                sortshader.SetBySemantic("LEVEL", BLOCK_SIZE);
                // The transpose back, and the row sort that reuses these constants, get LEVEL =
                // BLOCK_SIZE and LEVELMASK = level, e.g. 512 and 1024 in the first iteration.
                sortshader.SetBySemantic("LEVELMASK", level);
                sortshader.SetBySemantic("WIDTH", MATRIX_WIDTH);
                sortshader.SetBySemantic("HEIGHT", MATRIX_HEIGHT);
                sortshader.SetBySemantic("INPUTBUFFER", this.pgrid1.ShaderView);
                // Transposing from pgrid1 back into pgrid0 leaves the final row sort, and so the
                // result, in pgrid0.
                sortshader.SetBySemantic("RWBUFFER", this.pgrid0.UnorderedView);

                // Pass execution
                sortshader.ApplyPass(context, 0);

                // With 262144 elements this is again 32 by 32 groups, since MATRIX_WIDTH and
                // MATRIX_HEIGHT are both 512.
                context.Context.Dispatch(Convert.ToInt32(MATRIX_WIDTH / DIRECT_CS_TRANSPOSE_BLOCK_SIZE), Convert.ToInt32(MATRIX_HEIGHT / DIRECT_CS_TRANSPOSE_BLOCK_SIZE), 1);

                // Then sort the rows
                sortshader.SelectTechnique(techname);

                sortshader.ApplyPass(context, 0);

                context.Context.Dispatch(Convert.ToInt32(ELEMENTS / BLOCK_SIZE), 1, 1);

                // cleanup output
                container.RenderContext.CleanUpCS();
            }
        }
        #endregion
    }
}
