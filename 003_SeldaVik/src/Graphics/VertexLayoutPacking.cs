namespace SeldaVik.Graphics
{
  public enum VertexLayoutPacking
  {
    /// <summary>
    /// Default is Array, the 0 value.
    /// </summary>
    Array,
    Packed,

    // The names the Direct3D 11 layout table (GeometryLayoutPresets) and geometries use: one
    // buffer (input slot) per attribute, or all attributes interleaved in slot 0.
    SeperateSlot = Array,
    None = Array,
    NoDuplicate = Array,
    ArraySlot = Packed,
    DuplicateSlot0 = Packed
  }
}
