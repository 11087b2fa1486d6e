/*
 * Wraps a set of Direct3D 11 vertex buffer views, an optional index buffer view and a layout
 * description into one drawable object. The constructor copies buffer pointers and strides into a
 * geometry view, which Attach hands to the context's resource bindings. The Draw methods then
 * issue draw calls whose counts come either from CPU-side values or from an indirect-argument
 * buffer on the GPU. Layout queries map semantic names to the shader read view of the vertex
 * buffer that holds them. Regions set through SetSubsetInformation feed DrawSubset and GetSubset,
 * and a custom draw action, assigned only by NullVertex, replaces the buffer-driven draw in Draw
 * and DrawVertex.
 */
using System;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SeldaVik.Graphics.Direct3D11.LowLevel;
using SeldaVik.Core.Maths;

namespace SeldaVik.Graphics.Direct3D11
{
    public class Geometry
    {
        PrimitiveTopology primitiveTopology;
        VertexBufferReadView[] vertexBufferReadViews;
        IndexBufferReadView? indexBufferReadView;
        GeometryLayout geometryLayout;
        /// <summary>
        /// Passed in by the caller and exposed through LayoutSlotId; NullVertex obtains it from
        /// GeometryBindingCache.GetBindingId.
        /// </summary>
        int layoutSlotId;
        BoundingBox? boundingBox;
        /// <summary>
        /// Filled once in the constructor; SetIndexRegion and subsets change only the managed index
        /// view, not this one.
        /// </summary>
        GeometryView geometryView;
        /// <summary>
        /// When set, Draw and DrawVertex call it instead of issuing their own draw; only NullVertex
        /// assigns it.
        /// </summary>
        Action<Direct3D11GraphicsContext> customDrawAction;

        /// <summary>
        /// Returns the vertex count of the first vertex buffer; when that count lives in a GPU
        /// buffer it is read back from the dispatch buffer at its stored location.
        /// </summary>
        public int ReadVertexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            var countView = vertexBufferReadViews[0].VertexCountView;
            if (countView.IsInGpuBuffer)
            {
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<int>(countView.DispatchBuffer, countView.VertexCountLocation);
            }
            else
                return countView.VertexCount;
        }

        /// <summary>
        /// Same as ReadVertexCountDebug but for the index count; it reads IndexBufferView.Value, so
        /// it throws InvalidOperationException on geometry without an index buffer.
        /// </summary>
        public int ReadIndexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            if (IndexBufferView.Value.IndicesView.IsInGpuBuffer)
            {
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<int>(IndexBufferView.Value.IndicesView.DispatchBuffer, IndexBufferView.Value.IndicesView.IndexCountLocation);
            }
            else
                return IndexBufferView.Value.IndicesView.IndexCount;
        }
        public VertexBufferReadView[] VertexBuffers => vertexBufferReadViews;
        public IndexBufferReadView? IndexBufferView => indexBufferReadView;
        public PrimitiveTopology Topology => primitiveTopology;

        /// <summary>
        /// Preset layouts answer through the preset's Has queries for the five known semantic names
        /// and return false for any other name; custom layouts match when any input element carries
        /// exactly that name.
        /// </summary>
        public bool HasAttribute(string semanticName)
        {
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                var preset = geometryLayout.Preset.Layout;
                if (semanticName == "POSITION")
                    return preset.HasPosition();
                if (semanticName == "NORMAL")
                    return preset.HasNormals();
                if (semanticName == "TEXCOORD")
                    return preset.HasTexcoords();
                if (semanticName == "COLOR")
                    return preset.HasColor();
                if (semanticName == "OBJECTID")
                    return preset.HasObjectId();
            }
            else
            {
                var allInputElements = geometryLayout.Custom.InputElements;
                foreach (var element in allInputElements)
                {
                    if (element.SemanticName == semanticName)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Succeeds only when there is an index buffer and it exposes a shader read view; otherwise
        /// the out value is null.
        /// </summary>
        public bool TryGetIndexBufferReadView(out RawBufferReadView readview)
        {
            if(indexBufferReadView.HasValue && indexBufferReadView.Value.ShaderReadView != null)
            {
                readview = indexBufferReadView.Value.ShaderReadView;
                return true;
            }
            readview = null;
            return false;
        }

        /// <summary>
        /// Preset layouts use fixed slots: position in 0, normals in 1, texture coordinates in 2,
        /// and object ids in 1 or 2 depending on whether normals are present. Custom layouts take
        /// input element i to live in vertex buffer i, so the first element with the name decides.
        /// </summary>
        public bool TryGetReadView(string SemanticName, out RawBufferReadView readView)
        {
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                var preset = geometryLayout.Preset.Layout;
                if (SemanticName == "POSITION")
                {
                    // Every preset with a position carries it in slot 0.
                    if (preset.HasPosition())
                    {
                        readView = vertexBufferReadViews[0].ShaderReadView;
                        return true;
                    }

                    else if (preset == VertexLayoutPreset.Null)
                    {
                        // A preset with no position that is not Null falls through instead and
                        // reaches the final false below, because the name matches none of the
                        // later checks.
                        readView = null;
                        return false;
                    }
                }
                if (SemanticName == "NORMAL")
                {
                    // The presets listed here carry no normals; every other preset is taken to
                    // keep them in slot 1.
                    switch (preset)
                    {
                        case VertexLayoutPreset.Position3:
                        case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                        case VertexLayoutPreset.Position3_ObjectId:
                        case VertexLayoutPreset.Null:
                            readView = null;
                            return false;
                        default:
                            readView = vertexBufferReadViews[1].ShaderReadView;
                            return true;
                    }
                }
                if (SemanticName == "TEXCOORD")
                {
                    // The presets listed here carry no texture coordinates; every other preset is
                    // taken to keep them in slot 2.
                    switch (preset)
                    {
                        case VertexLayoutPreset.Position3:
                        case VertexLayoutPreset.Position3_Normal3:
                        case VertexLayoutPreset.Position3_ObjectId:
                        case VertexLayoutPreset.Position3_Normal3_ObjectId:
                        case VertexLayoutPreset.Null:
                            readView = null;
                            return false;
                        default:
                            readView = vertexBufferReadViews[2].ShaderReadView;
                            return true;
                    }
                }

                if (SemanticName == "OBJECTID")
                {
                    // Object ids sit in slot 1 directly after position when there are no normals,
                    // and in slot 2 when normals occupy slot 1.
                    switch (preset)
                    {
                        case VertexLayoutPreset.Position3_ObjectId:
                            readView = vertexBufferReadViews[1].ShaderReadView;
                            return true;
                        case VertexLayoutPreset.Position3_Normal3_ObjectId:
                            readView = vertexBufferReadViews[2].ShaderReadView;
                            return true;
                        default:
                            readView = null;
                            return false;                
                    }
                }
            }
            else
            {
                // The element index doubles as the vertex buffer index, so vertexBufferReadViews
                // must hold one view per input element, in the same order.
                for (int i = 0; i < geometryLayout.Custom.InputElements.Length; i++)
                {
                    if(SemanticName == geometryLayout.Custom.InputElements[i].SemanticName)
                    {
                        readView = vertexBufferReadViews[i].ShaderReadView;
                        return true;
                    }
                }
            }

            readView = null;
            return false;
        }

        public int LayoutSlotId => layoutSlotId;

        /// <summary>
        /// Per-subset copies of the index view; it stays empty until SetSubsetInformation runs, and
        /// SubsetCount reads its length.
        /// </summary>
        private IndexBufferReadView[] subsetIndexView = new IndexBufferReadView[0];
        /// <summary>
        /// Stores the arguments and fills the geometry view with one native buffer pointer and
        /// stride per vertex buffer in slot order, plus the index buffer pointer and format flag
        /// when an index buffer is given.
        /// </summary>
        public Geometry(PrimitiveTopology primitiveTopology, GeometryLayout geometryLayout, int layoutSlotId, IndexBufferReadView? indexBufferReadView, BoundingBox? boundingBox, params VertexBufferReadView[] vertexBufferReadViews)
        {
            this.primitiveTopology = primitiveTopology;
            this.indexBufferReadView = indexBufferReadView;
            this.vertexBufferReadViews = vertexBufferReadViews;
            this.geometryLayout = geometryLayout;
            this.layoutSlotId = layoutSlotId;
            this.boundingBox = boundingBox;

            this.geometryView.Topology = primitiveTopology;

            geometryView.VertexBufferCount = this.vertexBufferReadViews.Length;

            for (int i = 0; i < this.vertexBufferReadViews.Length; i++)
            {
                VertexBufferReadView view = vertexBufferReadViews[i];
                this.geometryView.SetVertexBuffer(i, view.Buffer.NativePointer, view.VertexSize);
            }

            if (indexBufferReadView.HasValue)
            {
                this.geometryView.IndexBuffer = indexBufferReadView.Value.Buffer.NativePointer;
                // The flag is inverted relative to the managed one: 1 marks the small index format
                // and 0 the large one.
                this.geometryView.Index_Small_Format = indexBufferReadView.Value.LargeIndexFormat ? 0 : 1;
            }
        }
        /// <summary>
        /// Hands the view prepared in the constructor, by reference, to the context's resource
        /// bindings.
        /// </summary>
        public void Attach(Direct3D11GraphicsContext graphicsContext)
        {
            graphicsContext.ResourceBindings.AttachGeometryView(ref geometryView);
        }

        /// <summary>
        /// Draws the first vertex buffer's vertices without indices and ignores any custom draw
        /// action; with no vertex buffers it does nothing. A GPU-resident count is drawn indirectly
        /// from the dispatch buffer at its count location.
        /// </summary>
        public void DrawPerVertex(Direct3D11GraphicsContext graphicsContext)
        {
            DeviceContext ctx = (DeviceContext)graphicsContext;
            if(vertexBufferReadViews.Length > 0)
            {
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    VertexCounterView countView = vertexBufferReadViews[0].VertexCountView;
                    ctx.DrawInstancedIndirect(countView.DispatchBuffer, countView.VertexCountLocation);
                }
                else
                    ctx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
            }

        }

        public BoundingBox? BoundingBox => boundingBox;

        /// <summary>
        /// Same non-indexed draw of the first vertex buffer's count as DrawPerVertex, except that a
        /// custom draw action, when set, runs in its place.
        /// </summary>
        public void DrawVertex(Direct3D11GraphicsContext graphicsContext)
        {
            if (customDrawAction != null)
            {
                customDrawAction.Invoke(graphicsContext);
                return;
            }
            DeviceContext ctx = (DeviceContext)graphicsContext;
            if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
            {
                VertexCounterView countView = vertexBufferReadViews[0].VertexCountView;
                ctx.DrawInstancedIndirect(countView.DispatchBuffer, countView.VertexCountLocation);
            }
            else
                ctx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
        }

        /// <summary>
        /// Each tuple is (first index location, index count); for example, (0, 36) and (36, 24)
        /// give two subsets covering indices 0 to 35 and 36 to 59. Every entry starts as a copy of
        /// the whole index view, so subsets share its buffer and GPU count settings, and an index
        /// buffer is required because .Value throws otherwise.
        /// </summary>
        public void SetSubsetInformation(Tuple<int, int>[] views)
        {
            subsetIndexView = new IndexBufferReadView[views.Length];
            for (int i = 0; i < views.Length; i++)
            {
                subsetIndexView[i] = indexBufferReadView.Value;
                subsetIndexView[i].FirstIndexLocation = views[i].Item1;
                subsetIndexView[i].IndicesView.IndexCount = views[i].Item2;
            }
        }

        public void SetIndexRegion(int location, int indicesCount)
        {
            // IndexBufferReadView is a struct, so Value yields a copy, and the edited copy must be
            // stored back for the change to reach the draw calls.
            IndexBufferReadView region = indexBufferReadView.Value;
            region.FirstIndexLocation = location;
            region.IndicesView.IndexCount = indicesCount;
            this.indexBufferReadView = region;
        }

        /// <summary>
        /// Runs the custom action if one is set; otherwise draws the current index region indexed,
        /// or falls back to a non-indexed draw of the first vertex buffer's count when there is no
        /// index buffer.
        /// </summary>
        public void Draw(Direct3D11GraphicsContext graphicsContext)
        {
            if (customDrawAction != null)
            {
                customDrawAction.Invoke(graphicsContext);
                return;
            }
            DeviceContext ctx = (DeviceContext)graphicsContext;
            if (indexBufferReadView.HasValue)
            {
                IndexBufferReadView region = indexBufferReadView.Value;
                if (region.IndicesView.IsInGpuBuffer)
                {
                    // Writes an instance count of 1 into the word after the index count, which is
                    // the instance-count field of Direct3D 11's indexed indirect arguments, so the
                    // GPU-written count draws one instance.
                    graphicsContext.CopyToBuffer<int>(1, region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation + sizeof(int));
                    ctx.DrawIndexedInstancedIndirect(region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation);
                }
                else
                    ctx.DrawIndexed(region.IndicesView.IndexCount, region.FirstIndexLocation, 0);
            }
            else
            {
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    VertexCounterView countView = vertexBufferReadViews[0].VertexCountView;
                    ctx.DrawInstancedIndirect(countView.DispatchBuffer, countView.VertexCountLocation);
                }
                else
                    ctx.Draw(vertexBufferReadViews[0].VertexCountView.VertexCount, 0);
            }
        }

        /// <summary>
        /// Returns without drawing when there is no index buffer; on the CPU path it passes the
        /// region's index count and first location as a vertex count and start vertex to a
        /// non-indexed Draw.
        /// </summary>
        public void DrawFace(Direct3D11GraphicsContext graphicsContext)
        {
            if (!IndexBufferView.HasValue)
                return;
            DeviceContext ctx = (DeviceContext)graphicsContext;
            IndexBufferReadView region = indexBufferReadView.Value;
            if (region.IndicesView.IsInGpuBuffer)
            {
                graphicsContext.CopyToBuffer<int>(1, region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation + sizeof(int));
                ctx.DrawInstancedIndirect(region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation);
            }
            else
                ctx.Draw(region.IndicesView.IndexCount, region.FirstIndexLocation);
        }

        /// <summary>
        /// Draws one region prepared by SetSubsetInformation; subsetIndex must be below SubsetCount
        /// or the array access throws.
        /// </summary>
        public void DrawSubset(Direct3D11GraphicsContext graphicsContext, int subsetIndex)
        {
            DeviceContext ctx = (DeviceContext)graphicsContext;
            IndexBufferReadView region = subsetIndexView[subsetIndex];
            if (region.IndicesView.IsInGpuBuffer)
            {
                graphicsContext.CopyToBuffer<int>(1, region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation + sizeof(int));
                ctx.DrawIndexedInstancedIndirect(region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation);
            }
            else
                ctx.DrawIndexed(region.IndicesView.IndexCount, region.FirstIndexLocation, 0);
        }

        /// <summary>
        /// Indexed geometry draws instanceCount instances, and on the GPU path that count is first
        /// written into the indirect arguments. Without an index buffer, the CPU path passes
        /// instanceCount to DrawInstanced.
        /// </summary>
        public void DrawInstanced(Direct3D11GraphicsContext graphicsContext, int instanceCount)
        {
            DeviceContext ctx = (DeviceContext)graphicsContext;
            if (indexBufferReadView.HasValue)
            {
                IndexBufferReadView region = indexBufferReadView.Value;
                
                if (region.IndicesView.IsInGpuBuffer)
                {
                    graphicsContext.CopyToBuffer<int>(instanceCount, region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation + sizeof(int));
                    ctx.DrawIndexedInstancedIndirect(region.IndicesView.DispatchBuffer, (int)region.IndicesView.IndexCountLocation);
                }
                else
                    ctx.DrawIndexedInstanced(region.IndicesView.IndexCount, instanceCount, region.FirstIndexLocation, 0, 0);
            }
            else
            {
                if (vertexBufferReadViews[0].VertexCountView.IsInGpuBuffer)
                {
                    VertexCounterView countView = vertexBufferReadViews[0].VertexCountView;
                    ctx.DrawInstancedIndirect(countView.DispatchBuffer, countView.VertexCountLocation);
                }
                else
                    ctx.DrawInstanced(vertexBufferReadViews[0].VertexCountView.VertexCount, instanceCount, 0, 0);
            }
        }

        /// <summary>
        /// Builds a geometry with no buffers whose drawing goes entirely through the custom action:
        /// it attaches the context's null layout with the given topology, then draws vertexCount
        /// points over instanceCount instances. The lambda captures all three values, so they are
        /// fixed when the geometry is created.
        /// </summary>
        public static Geometry NullVertex(Direct3D11GraphicsDevice graphicsDevice, int vertexCount, int instanceCount = 1, PrimitiveTopology topology = PrimitiveTopology.PointList)
        {
            GeometryLayout geoLayout = GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Packed);
            int layoutSlot = graphicsDevice.GeometryBindingCache.GetBindingId(geoLayout);

            return new Geometry(topology, 
                GeometryLayout.AsPreset(VertexLayoutPreset.Null, VertexLayoutPacking.Array), 
                layoutSlot, null, null)
            {
                customDrawAction = (Direct3D11GraphicsContext ctx) => {

                    ctx.AttachNullLayout(topology);
                    ctx.DrawPointsInstanced(vertexCount, instanceCount);
                }
            };
        }


        public int SubsetCount => subsetIndexView.Length;

        /// <summary>
        /// Returns a new geometry that shares this one's vertex buffers, layout, slot id and
        /// bounding box and uses the chosen subset region as its whole index view; the new geometry
        /// has no subsets and no custom draw action.
        /// </summary>
        public Geometry GetSubset(int subsetIndex)
        {
            return new Geometry(this.primitiveTopology, 
                this.geometryLayout, this.layoutSlotId, 
                this.subsetIndexView[subsetIndex],
                this.boundingBox, 
                this.vertexBufferReadViews);
        }
    }

}
