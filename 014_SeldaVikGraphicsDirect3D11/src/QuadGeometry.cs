/*
 * Holds a drawable mesh as GPU buffer views: one vertex buffer view per attribute, an index buffer
 * view, the GeometryLayout that says which buffer carries which vertex semantic, and an optional
 * bounding box. Lookups by semantic name go through the layout. For presets the buffer position is
 * fixed per preset, and for custom layouts it is the position of the matching input element. The
 * debug count readers return the CPU-side count, or read it back from the GPU when the count lives
 * in a buffer.
 */
using System;

using SharpDX;
using SharpDX.Mathematics;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using SeldaVik.Core.Graphics;


namespace SeldaVik.Graphics.Direct3D11
{
    public class QuadGeometry
    {
        private VertexBufferReadView[] vertexBufferReadViews;
        private IndexBufferReadView indexBufferReadView;

        /// <summary>
        /// The count is taken from the first vertex buffer view alone; when it sits in a GPU buffer
        /// it is read back at VertexCountLocation through the context's readback pipeline.
        /// </summary>
        public int ReadVertexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            var countView = vertexBufferReadViews[0].VertexCountView;
            if (countView.IsInGpuBuffer == true)
            {
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<int>(countView.DispatchBuffer, countView.VertexCountLocation);
            }
            return countView.VertexCount;
        }

        public int ReadIndexCountDebug(Direct3D11GraphicsContext graphicsContext)
        {
            // IndexBufferView wraps a non-nullable stored view, so .Value always succeeds here.
            if(IndexBufferView.Value.IndicesView.IsInGpuBuffer == true)
            {
                return graphicsContext.ReadbackPipeline.ReadScalarDebug<int>(IndexBufferView.Value.IndicesView.DispatchBuffer, IndexBufferView.Value.IndicesView.IndexCountLocation);
            }
            return IndexBufferView.Value.IndicesView.IndexCount;
        }

        // >  1. 기하 데이터 읽기

        
        public VertexBufferReadView[] VertexBuffers {get {return vertexBufferReadViews; } }
        public IndexBufferReadView? IndexBufferView { get { return indexBufferReadView; } }

        /// <summary>
        /// For presets the answer comes from the preset's own queries and covers only position,
        /// normal, texture coordinate, colour and object id; any other name, tangent and binormal
        /// included, gives false. Custom layouts match the name against each input element.
        /// </summary>
        public bool HasAttribute(string semanticName)
        {
            if(geometryLayout.Type == GeometryLayoutType.Preset)
            {
                var preset = geometryLayout.Preset.Layout;
                if (semanticName == GeometryLayoutPresets.PositionSemantic) return preset.HasPosition();
                if (semanticName == GeometryLayoutPresets.NormalSemantic) return preset.HasNormals();
                if (semanticName == GeometryLayoutPresets.TexCoordSemantic) return preset.HasTexcoords();
                if (semanticName == GeometryLayoutPresets.ColorSemantic) return preset.HasColor();
                if (semanticName == GeometryLayoutPresets.ObjectIdSemantic) return preset.HasObjectId();
                return false;
            }

            foreach ( var element in geometryLayout.Custom.InputElements)
            {
                if (element.SemanticName == semanticName) return true;
            }
            return false;
        }


        public RawBufferReadView IndexBufferReadView
        {
            get
            {
                return indexBufferReadView.ShaderReadView;
            }
        }

        /// <summary>
        /// Maps a semantic to the read view of the vertex buffer that carries it; the buffer index
        /// must line up with the layout's element order, which for the presets follows the Pick
        /// orders in GeometryLayoutPresets.
        /// </summary>
        public bool TryGetReadView(string SemanticName, out RawBufferReadView readView)
        {
            // preset인 경우
            if (geometryLayout.Type == GeometryLayoutType.Preset)
            {
                if (SemanticName == GeometryLayoutPresets.PositionSemantic)
                {
                    var layout = geometryLayout.Preset.Layout;
                    // Every preset listed here has position first, so it is always buffer 0.
                    if ((layout == VertexLayoutPreset.Position3_Normal3_UV2) ||
                        (layout == VertexLayoutPreset.Position3) ||
                        (layout == VertexLayoutPreset.Position3_ObjectId) ||
                        (layout == VertexLayoutPreset.Position3_Normal3) ||
                        (layout == VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array) ||
                        (layout == VertexLayoutPreset.Position3_Color4f_UV2_Array) ||
                        (layout == VertexLayoutPreset.Position3_Normal3_ObjectId))
                    {
                        readView = vertexBufferReadViews[0].ShaderReadView;
                        return true;
                    }

                    readView = null;
                    return false;
                }

                if (SemanticName == GeometryLayoutPresets.NormalSemantic)
                {
                    var layout = geometryLayout.Preset.Layout;
                    // Presets not listed, such as Position3_ObjectId, leave the switch and fall
                    // through the later checks to the final false.
                    switch (layout)
                    {
                        case VertexLayoutPreset.Position3:
                        case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                        case VertexLayoutPreset.Null:
                            readView = null;
                            return false;
                        case VertexLayoutPreset.Position3_Normal3_UV2:// 표준 정점
                        case VertexLayoutPreset.Position3_Normal3:
                        case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                        case VertexLayoutPreset.Position3_Normal3_ObjectId: //debug
                            readView = vertexBufferReadViews[1].ShaderReadView;
                            return true;
                    }
                } // end context of normal sem
                if (SemanticName == GeometryLayoutPresets.TexCoordSemantic)
                {
                    var layout = geometryLayout.Preset.Layout;
                    switch (layout)
                    {
                        case VertexLayoutPreset.Position3:
                        case VertexLayoutPreset.Position3_Normal3:
                        case VertexLayoutPreset.Null:
                            readView = null;
                            return false;
                        case VertexLayoutPreset.Position3_Normal3_UV2:// 표준 정점
                        case VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array:
                        case VertexLayoutPreset.Position3_Color4f_UV2_Array:
                            // Texture coordinates are third in each of these presets, so they are
                            // buffer 2; this includes the colour preset, whose order is position,
                            // colour, texture coordinates.
                            readView = vertexBufferReadViews[2].ShaderReadView;
                            return true;
                    }
                }
                if (SemanticName == GeometryLayoutPresets.ObjectIdSemantic)
                {
                    var layout = geometryLayout.Preset.Layout;
                    // Object id sits right after position, or after position and normal, hence
                    // buffer 1 or 2.
                    switch (layout)
                    {
                        case VertexLayoutPreset.Position3_ObjectId:
                            {
                                readView = vertexBufferReadViews[1].ShaderReadView;
                                return true;
                            }
                        case VertexLayoutPreset.Position3_Normal3_ObjectId:
                            {
                                readView = vertexBufferReadViews[2].ShaderReadView;
                                return true;
                            }
                        default:
                            readView = null;
                            return false;
                    }
                }
            }// end context of preset layout
            
            
            // custom인 경우
            else
            {
                // Buffer i is taken for input element i, so the view array must follow the element
                // order; the first element with the name wins.
                for (int i=0;i <  geometryLayout.Custom.InputElements.Length; i++)
                {
                    if(SemanticName ==  geometryLayout.Custom.InputElements[i].SemanticName)
                    {
                        readView = vertexBufferReadViews[i].ShaderReadView;
                        return true;
                    }
                }
            }

            readView = null;
            return false;
        }

        private GeometryLayout geometryLayout;

        /// <summary>
        /// 도형 메쉬 클래스입니다.
        /// </summary> 
        public QuadGeometry(
            GeometryLayout geometryLayout,
            IndexBufferReadView indexBufferReadView,
            BoundingBox? boundingBox,
            params VertexBufferReadView[] vertexBufferReadViews)
        {
            // The view array is stored as passed, so its order must match the layout; the bounding
            // box may be null.
            this.indexBufferReadView = indexBufferReadView;
            this.vertexBufferReadViews = vertexBufferReadViews;
            this.geometryLayout = geometryLayout;

            this.boundingBox = boundingBox;
        }

        /// <summary>
        /// Null when no bounds were given.
        /// </summary>
        private BoundingBox? boundingBox;
        public BoundingBox? BoundingBox { get { return boundingBox; } }
    }
}
