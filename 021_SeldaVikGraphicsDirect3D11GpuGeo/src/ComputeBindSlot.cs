namespace SeldaVik.Graphics.Direct3D11.GpuGeometry
{
    /// <summary>
    /// Shader view slots a modifier binds beside the geometry binding table, which holds slots 0 to 12.
    /// </summary>
    public enum ComputeBindSlot
    {
        SlotOffsetBuffer = 13
    }
}
