/*
 * Builds a lookup table of InputElement arrays once, at construction, for pairings of a
 * VertexLayoutPreset with a VertexLayoutPacking. Each preset except Null is picked from one list
 * of seven attributes. The Packed form keeps its attributes in slot 0 with appended offsets, so
 * they interleave in one buffer, while the Array form puts attribute i in slot i. GetPresetIndex
 * flattens each pair to a row-major index, and both construction and lookups use it.
 */
using System;

using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace SeldaVik.Graphics.Direct3D11
{
    public class GeometryLayoutPresets
    {
        public const string PositionSemantic = "POSITION";
        public const string NormalSemantic = "NORMAL";
        public const string TexCoordSemantic = "TEXCOORD";
        public const string TangentSemantic = "TANGENT";
        public const string BinormalSemantic = "BINORMAL";
        public const string ColorSemantic = "COLOR";
        public const string ObjectIdSemantic = "OBJECTID";

        /// <summary>
        /// Flat table of size PresetCount, indexed by GetPresetIndex; a pairing not filled in the
        /// constructor stays null.
        /// </summary>
        private InputElement[][] presets;
        private int layoutPresetCount;
        private int layoutPackingCount;

        public int PresetCount { get { return layoutPresetCount * layoutPackingCount; } }

        public GeometryLayoutPresets()
        {
            // Sizes come from the enums' value counts, which matches GetPresetIndex only while the
            // enum values run from 0 upward without gaps.
            layoutPresetCount  = Enum.GetValues(typeof(VertexLayoutPreset)).Length;
            layoutPackingCount = Enum.GetValues(typeof(VertexLayoutPacking)).Length;

            // stdvertex
            InputElement[] stdvertex = new InputElement[]
            {
                new InputElement(PositionSemantic,  0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
                new InputElement(NormalSemantic,    0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
                new InputElement(TexCoordSemantic,  0, Format.R32G32_Float, InputElement.AppendAligned, 0),
                new InputElement(TangentSemantic,   0, Format.R32G32B32_Float,  InputElement.AppendAligned, 0),
                new InputElement(BinormalSemantic,  0, Format.R32G32B32_Float,  InputElement.AppendAligned, 0),
                new InputElement(ColorSemantic,     0, Format.R32G32B32A32_Float, InputElement.AppendAligned, 0),
                new InputElement(ObjectIdSemantic,  0, Format.R32_UInt, InputElement.AppendAligned, 0)
            };

            // Prepare each presets.
            presets = new InputElement[PresetCount][];
            { // Standard vertex
                // Pick keeps slot 0 and AppendAligned, giving the interleaved Packed form;
                // ArraySlot derives the Array form from it.
                var stdpp = stdvertex.Pick(0, 1, 2);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Packed)] = stdpp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2, VertexLayoutPacking.Array)] = stdpp.ArraySlot();
            }
            { // Position only
                // A single attribute already sits in slot 0, so both packings can share one array.
                var ppp = stdvertex.Pick(0);
                presets[GetPresetIndex(VertexLayoutPreset.Position3, VertexLayoutPacking.Array)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3, VertexLayoutPacking.Packed)] = ppp;
            }
            { // Position-ObjectId
                var ppp = stdvertex.Pick(0, 6);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_ObjectId, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_ObjectId, VertexLayoutPacking.Array)] = ppp.ArraySlot();
            }
            { // Position-Normal
                var ppp = stdvertex.Pick(0, 1);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3, VertexLayoutPacking.Array)] = ppp.ArraySlot();
            }
            { // POS - NORM - TEX - TANGENT - BINORMAL
                var ppp = stdvertex.Pick(0, 1, 2, 3, 4);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array, VertexLayoutPacking.Array)] = ppp.ArraySlot();
            }
            { // POS - Color - TEX
                // The order Pick(0, 5, 2) puts colour before texture coordinates, so in the Array
                // form colour is slot 1 and texture coordinates slot 2.
                var ppp = stdvertex.Pick(0, 5, 2);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Color4f_UV2_Array, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Color4f_UV2_Array, VertexLayoutPacking.Array)] = ppp.ArraySlot();
            }
            { // POS - Normal - ObjectId
                var ppp = stdvertex.Pick(0, 1, 6);
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_ObjectId, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Position3_Normal3_ObjectId, VertexLayoutPacking.Array)] = ppp.ArraySlot();
            }
            { // NoInput
                // Null maps to an empty layout with no input elements, shared by both packings.
                var ppp = new InputElement[0];
                presets[GetPresetIndex(VertexLayoutPreset.Null, VertexLayoutPacking.Packed)] = ppp;
                presets[GetPresetIndex(VertexLayoutPreset.Null, VertexLayoutPacking.Array)] = ppp;
            }
        }

        /// <summary>
        /// Row-major flattening: with two packing values, preset 3 with packing 1 gives 3 * 2 + 1 =
        /// 7.
        /// </summary>
        public int GetPresetIndex(VertexLayoutPreset preset, VertexLayoutPacking packing)
        {
            return (int)preset * layoutPackingCount + (int)packing;
        }

        /// <summary>
        /// Returns the shared array itself; changing its elements changes the preset for every
        /// later caller.
        /// </summary>
        public InputElement[] GetPreset(VertexLayoutPreset preset, VertexLayoutPacking packing)
        {
            var index = GetPresetIndex(preset, packing);
            return presets[index];
        }

        /// <summary>
        /// Takes a flat index as produced by GetPresetIndex, in the range 0 to PresetCount - 1.
        /// </summary>
        public InputElement[] GetPreset(int index)
        {
            return presets[index];
        }

    }
}
