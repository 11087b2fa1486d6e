/*
 * Names vertex layouts with fixed numbers and answers, through extension methods, which attributes
 * each layout has: position, normals, texture coordinates, color, object id or tangent basis. Each
 * predicate is a plain comparison against a fixed set of members, so a newly added layout reports
 * position only until it is listed in the other predicates.
 */
namespace SeldaVik.Graphics
{
    public enum VertexLayoutPreset
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps each number.
        /// </summary>
        Position3_Normal3_UV2 = 0,
        Position3_Normal3 = 1,
        Position3 = 2,
        Position3_Normal3_UV2_TBN3_Array = 3,
        Position3_Color4f_UV2_Array = 4,
        Null = 5,
        Position3_ObjectId = 6,
        Position3_Normal3_ObjectId = 7,
    }

    public static class VertexLayoutPresetExtensionMethods
    {
        /// <summary>
        /// True for every preset except Null, including both ObjectId layouts.
        /// </summary>
        public static bool HasPosition(this VertexLayoutPreset preset)
            => preset != VertexLayoutPreset.Null;

        /// <summary>
        /// The presets whose names carry Normal3 report normals; the color and position-only
        /// layouts do not.
        /// </summary>
        public static bool HasNormals(this VertexLayoutPreset preset)
            => preset == VertexLayoutPreset.Position3_Normal3
            || preset == VertexLayoutPreset.Position3_Normal3_UV2
            || preset == VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array
            || preset == VertexLayoutPreset.Position3_Normal3_ObjectId
            ? true
            : false;

        /// <summary>
        /// Only the three layouts with UV2 in the name; Position3_Normal3_ObjectId has normals but
        /// no texcoords.
        /// </summary>
        public static bool HasTexcoords(this VertexLayoutPreset preset)
            => preset == VertexLayoutPreset.Position3_Color4f_UV2_Array
            || preset == VertexLayoutPreset.Position3_Normal3_UV2
            || preset == VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array
            ? true
            : false;

        public static bool HasColor(this VertexLayoutPreset preset)
            => preset == VertexLayoutPreset.Position3_Color4f_UV2_Array;

        public static bool HasObjectId(this VertexLayoutPreset preset)
            => preset == VertexLayoutPreset.Position3_ObjectId
            || preset == VertexLayoutPreset.Position3_Normal3_ObjectId;

        /// <summary>
        /// Only the TBN3 layout, which also reports normals and texcoords.
        /// </summary>
        public static bool HasTangentBasis(this VertexLayoutPreset preset)
            => preset == VertexLayoutPreset.Position3_Normal3_UV2_TBN3_Array;
    }
}
