/*
 * Describes a vertex layout either as a preset choice plus packing or as an explicit InputElement
 * array. Type tells which of Preset and Custom holds the meaning, and the factory methods fill
 * only that one, leaving the other at its default.
 */
using System;

using SharpDX.Direct3D11;

namespace SeldaVik.Graphics.Direct3D11
{
    public struct GeometryLayout
    {
        public GeometryLayoutType Type;
        public PresetLayout Preset;
        public CustomLayout Custom;

        // 어떤 미리 설정된 Vertex Layout을 사용할 것인가?
        public static GeometryLayout AsPreset(VertexLayoutPreset vertexLayout, VertexLayoutPacking packing = VertexLayoutPacking.Array)
        {
            // Packing defaults to Array, one buffer per attribute.
            return new GeometryLayout()
            {
                Type = GeometryLayoutType.Preset,
                Preset = new PresetLayout()
                {
                    Layout = vertexLayout,
                    Packing = packing   
                },
            };
        }
        
        /// <summary>
        /// The array is stored by reference, not copied.
        /// </summary>
        public static GeometryLayout AsCustom(InputElement[] inputElements)
        {
            return new GeometryLayout()
            {
                Type = GeometryLayoutType.Custom,
                Custom = new CustomLayout()
                {
                    InputElements = inputElements
                }
            };
        }

        public struct CustomLayout
        {
            public InputElement[] InputElements;
        }

        public struct PresetLayout
        {
            public VertexLayoutPreset Layout;
            public VertexLayoutPacking Packing;
        }
    }

}
