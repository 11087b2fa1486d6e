/*
 * Pre-builds one ResourceBindingTable for compute passes over GPU geometry and fills it anew for
 * each pass. It holds a constant buffer at slot 8 and three view tables: common data at slot 0,
 * face data (index, generation, weight) at slots 1 to 3, and nine vertex channels at slots 4 to
 * 12. Each table has read views and write views over the same slots. A pass resets the face and
 * vertex tables, attaches the buffers it needs, attaches the table to a graphics context,
 * dispatches and then detaches. The extension class turns a single attribute value into its flag
 * bit so that read and write masks can be tested.
 */
using SeldaVik.Core.Collections;
using SeldaVik.Graphics.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Both methods throw InvalidOperationException for any value outside their listed cases.
    /// AttachVertexData below casts 0 to 8 to GeometryVertexAttribute, so each of those values has
    /// to be one of the nine vertex cases here.
    /// </summary>
    public static class GeometryVertexAttributeExtentions
    {
        /// <summary>
        /// Conversion utility for extracting the flags of an attribute.
        /// </summary>
        public static GeometryVertexAttributes GetFlagAttribute(this GeometryVertexAttribute attribute) => attribute switch
        {
            GeometryVertexAttribute.Position => GeometryVertexAttributes.Position,
            GeometryVertexAttribute.Normal => GeometryVertexAttributes.Normal,
            GeometryVertexAttribute.Texcoord => GeometryVertexAttributes.Texcoord,
            GeometryVertexAttribute.Color => GeometryVertexAttributes.Color,
            GeometryVertexAttribute.ObjectID => GeometryVertexAttributes.ObjectID,
            GeometryVertexAttribute.Center => GeometryVertexAttributes.Center,
            GeometryVertexAttribute.Tangent => GeometryVertexAttributes.Tangent,
            GeometryVertexAttribute.Binormal => GeometryVertexAttributes.Binormal,
            GeometryVertexAttribute.Weight => GeometryVertexAttributes.Weight,
            _ => throw new System.InvalidOperationException("Invalid enum type")
        };
        /// <summary>
        /// Conversion utility for extracting the flags of an attribute.
        /// </summary>
        public static GeometryFaceAttributes GetFlagAttribute(this GeometryFaceAttribute attribute) => attribute switch
        {
            GeometryFaceAttribute.Index => GeometryFaceAttributes.Index,
            GeometryFaceAttribute.Generation => GeometryFaceAttributes.Generation,
            GeometryFaceAttribute.Weight => GeometryFaceAttributes.Weight,
            _ => throw new System.InvalidOperationException("Invalid enum type")
        };
    }

    /// <summary>
    /// A utility class that simplifies working with GpuGeometryData
    /// by pre-baking a "table layout" that can easily be swapped in and out
    /// to bind the geometry buffers as readable and writable to hlsl.
    /// </summary>
    public sealed class GeometryBindingTable
    {
        #region constants
        // 3 tables:
        // 0. common data
        // 1. face data
        // 2. vertex data

        public enum FaceAttributeBinding
        {
            Index,
            Generation,
            Weight
        }

        /// <summary>
        /// Start slot plus count gives each table's range: common 0, face 1 to 3, vertex 4 to 12.
        /// The ranges sit back to back, so growing one table means shifting the start slots after
        /// it.
        /// </summary>
        private const int COMMON_START_SLOT = 0;
        private const int INDEX_START_SLOT = 1;
        private const int VERTEX_START_SLOT = 4;

        private const int COMMON_SLOT_COUNT = 1;
        private const int INDEX_SLOT_COUNT = 3;
        private const int VERTEX_SLOT_COUNT = 9;

        /// <summary>
        /// Slot of the single constant buffer; the buffer passed to AttachConstantBuffer lands
        /// here.
        /// </summary>
        private const int COMMON_SETTINGS_SLOT = 8;

        private const int COMMON_TABLE_INDEX = 0;
        private const int FACE_TABLE_INDEX = 1;
        private const int VERTEX_TABLE_INDEX = 2;

        #endregion
        #region fields

        /// <summary>
        /// Multi table resource binding. See constants about how we index our tables.
        /// </summary>
        private ResourceBindingTable resourceTable;

        #endregion
        #region constructor

        public GeometryBindingTable(Direct3D11GraphicsDevice graphicsDevice)
        {
            // Declares the table shape once: one constant-buffer entry and three view tables, all
            // for the compute stage. The write-view calls use literal starts and counts equal to
            // the constants (0 and 1, 1 and 3, 4 and 9), so the two must be changed together.
            resourceTable = new ResourceBindingTable(3, 1, 0, 3);

            // init constant buffer
            resourceTable.InitConstantBuffer(0, COMMON_SETTINGS_SLOT, 1, ResourceBindingStageFlags.Compute);

            // init table 0 - common
            resourceTable.InitShaderView(COMMON_TABLE_INDEX, COMMON_START_SLOT, COMMON_SLOT_COUNT, ResourceBindingStageFlags.Compute);
            // init table 1 - face buffers
            resourceTable.InitShaderView(FACE_TABLE_INDEX, INDEX_START_SLOT, INDEX_SLOT_COUNT, ResourceBindingStageFlags.Compute);
            // init table 2 - vertex
            resourceTable.InitShaderView(VERTEX_TABLE_INDEX, VERTEX_START_SLOT, VERTEX_SLOT_COUNT, ResourceBindingStageFlags.Compute);

            // write views
            resourceTable.InitWriteView(0, COMMON_START_SLOT, 1);
            // index + generation + weight.
            resourceTable.InitWriteView(1, INDEX_START_SLOT, 3);
            // vertex channels
            resourceTable.InitWriteView(2, VERTEX_START_SLOT, 9);
        }

        #endregion
        #region methods

        /// <summary>
        /// COMMON_TABLE_INDEX is 0, the same index the constructor gave its only constant-buffer
        /// entry, so the buffer goes to slot 8.
        /// </summary>
        public void AttachConstantBuffer(DynamicConstantBuffer buffer) => resourceTable.SetConstantBuffer(COMMON_TABLE_INDEX, 0, buffer.NativePointer);
        public void AttachCommonData(GpuGeometryDataStore data)
        {
            // The count buffer is bound for reading and the accumulator for writing, both at the
            // first slot of table 0.
            resourceTable.SetShaderResource(COMMON_TABLE_INDEX, 0, data.readCountBuffer.ReadView.View.NativePointer);
            resourceTable.SetWriteView(COMMON_TABLE_INDEX, 0, data.accumulatorBuffer.WriteView.View.NativePointer, 0);
        }

        public void AttachVertexData(GeometryVertexData data, GeometryVertexAttributes readAttributes, GeometryVertexAttributes writeAttributes, int? weightChannelIndex)
        {
            // Slot i holds attribute (GeometryVertexAttribute)i. An attribute in both masks gets a
            // read view and a write view of its one buffer. A flag for a buffer the vertex data
            // never created makes GetVertexBuffer throw, and the weight slot receives weight
            // channel 0. Slots whose flags are absent keep their earlier binding, so call Reset
            // first.
            for (int i = 0; i < VERTEX_SLOT_COUNT; i++)
            {
                var attribute = (GeometryVertexAttribute)i;
                var flag = attribute.GetFlagAttribute();
                if (readAttributes.HasFlag(flag))
                {
                    resourceTable.SetShaderResource(VERTEX_TABLE_INDEX, i, data.GetVertexBuffer(attribute).ReadView.View.NativePointer);
                }
                if (writeAttributes.HasFlag(flag))
                {
                    resourceTable.SetWriteView(VERTEX_TABLE_INDEX, i, data.GetVertexBuffer(attribute).WriteView.View.NativePointer, 0);
                }
            }
        }

        public void AttachVertexReadOnly(GeometryVertexData data, int? weightChannelIndex)
        {
            // Binds read views only: position at slot 0, normal at slot 1 and, when a channel is
            // given, that weight channel at slot 8, the last vertex slot.
            resourceTable.SetShaderResource(VERTEX_TABLE_INDEX, 0, data.GetVertexBuffer(GeometryVertexAttribute.Position).ReadView.View.NativePointer);
            resourceTable.SetShaderResource(VERTEX_TABLE_INDEX, 1, data.GetVertexBuffer(GeometryVertexAttribute.Normal).ReadView.View.NativePointer);

            if (weightChannelIndex != null)
            {
                resourceTable.SetShaderResource(VERTEX_TABLE_INDEX, 8, data.GetVertexWeightBuffer((int)weightChannelIndex).ReadView.View.NativePointer);
            }
        }

        public void AttachVertexWeightWriteChannel(GeometryVertexData data, int weightChannelIndex)
        {
            // The weight channel's write view goes to vertex slot 2, not to slot 8 where
            // AttachVertexReadOnly puts its read view.
            resourceTable.SetWriteView(VERTEX_TABLE_INDEX, 2, data.GetVertexWeightBuffer(weightChannelIndex).WriteView.View.NativePointer, 0);
        }

        /// <summary>
        /// Sets write views for position and normal at slots 0 and 1; no read views are set for
        /// them.
        /// </summary>
        public void AttachVertexReadWrite(GeometryVertexData data)
        {
            // write
            resourceTable.SetWriteView(VERTEX_TABLE_INDEX, 0, data.GetVertexBuffer(GeometryVertexAttribute.Position).WriteView.View.NativePointer, 0);
            resourceTable.SetWriteView(VERTEX_TABLE_INDEX, 1, data.GetVertexBuffer(GeometryVertexAttribute.Normal).WriteView.View.NativePointer, 0);
        }

        /// <summary>
        /// Index Read + Weighted Read/Write (Unmodified Generation)
        /// </summary>
        public void AttachIndexData(GpuGeometryDataStore data, int? weightChannelIndex)
        {
            // read
            resourceTable.SetShaderResource(FACE_TABLE_INDEX, 0, data.ReadIndexBufferView.View.NativePointer);
            // Index and generation each get a read view and a write view in the same face slot,
            // taken from the store's separate read and write view properties.
            resourceTable.SetWriteView(FACE_TABLE_INDEX, 0, data.WriteIndexBufferView.View.NativePointer, 0);

            // write to itself.
            resourceTable.SetShaderResource(FACE_TABLE_INDEX, 1, data.ReadGenerationBufferView.View.NativePointer);
            resourceTable.SetWriteView(FACE_TABLE_INDEX, 1, data.WriteGenerationBufferView.View.NativePointer, 0);

            if (weightChannelIndex != null)
            {
                // write to itself.
                resourceTable.SetShaderResource(FACE_TABLE_INDEX, 2, data.GetIndexWeightReadView((int)weightChannelIndex).View.NativePointer);
                resourceTable.SetWriteView(FACE_TABLE_INDEX, 2, data.GetIndexWeightWriteView((int)weightChannelIndex).View.NativePointer, 0);
            }
        }

        /// <summary>
        /// Index Read + Weighted Read
        /// </summary>
        public void AttachReadOnlyIndexData(GpuGeometryDataStore data, int? weightChannelIndex)
        {
            // read
            resourceTable.SetShaderResource(FACE_TABLE_INDEX, 0, data.ReadIndexBufferView.View.NativePointer);

            resourceTable.SetShaderResource(FACE_TABLE_INDEX, 1, data.ReadGenerationBufferView.View.NativePointer);

            if (weightChannelIndex != null)
            {
                resourceTable.SetShaderResource(FACE_TABLE_INDEX, 2, data.GetIndexWeightReadView((int)weightChannelIndex).View.NativePointer);
            }
        }

        /// <summary>
        /// Binds only the write view of face slot 2; AttachReadOnlyIndexData binds no write views.
        /// </summary>
        public void AttachIndexWeightWriteChannel(GpuGeometryDataStore data, int weightChannelIndex)
        {
            resourceTable.SetWriteView(FACE_TABLE_INDEX, 2, data.GetIndexWeightWriteView(weightChannelIndex).View.NativePointer, 0);
        }

        public void AttachTable(Direct3D11GraphicsContext graphicsContext)
        {
            // Passed by ref, so the binding call can change the resourceTable field itself.
            // DetachTable mirrors this after the dispatch.
            graphicsContext.ResourceBindings.AttachTable(ref resourceTable);
        }

        public void DetachTable(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.DetachTable(ref resourceTable);
        }

        public void Reset()
        {
            // Clears the face and vertex tables only. The common table and the constant buffer
            // stay bound until the next AttachCommonData or AttachConstantBuffer replaces them.
            resourceTable.ClearShaderResources(VERTEX_TABLE_INDEX);
            resourceTable.ClearShaderResources(FACE_TABLE_INDEX);
            resourceTable.ClearWriteViews(VERTEX_TABLE_INDEX);
            resourceTable.ClearWriteViews(FACE_TABLE_INDEX);
        }

        #endregion
    }
}
