namespace SeldaVik.Graphics.Direct3D11.Flex.Interop
{
    public enum ComputeType
    {
        CUDA, // CUDA compute back-end with DX11 graphics interop (supports all features)
        D3D11, // DX11 compute back-end with DX11 graphics interop (supports all features)
        D3D12 // DX12 compute back-end (no interop, same-GPU only, extensions only)
    }

    #region Initialization

    /// <summary>
    /// Error is 0, so it cannot be tested as a flag bit. All sets every bit.
    /// </summary>
    public enum ErrorSeverity : uint
    {
        Error = 0,
        Info = 1,
        Warning = 2,
        Debug = 4,
        All = 0xFFFFFFFF
    }

    #endregion
}
