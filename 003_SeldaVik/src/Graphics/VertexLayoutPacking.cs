namespace SeldaVik.Graphics
{
  public enum VertexLayoutPacking
  {
    /// <summary>
    /// Default is Array, the 0 value.
    /// </summary>
    Array,
    Packed,

    // The names of the Direct3D 11 layout table (GeometryLayoutPresets).
    ArraySlot = Array,
    SeperateSlot = Packed
  }
}
