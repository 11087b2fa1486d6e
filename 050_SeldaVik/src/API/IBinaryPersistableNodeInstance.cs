namespace SeldaVik.API
{
    /// <summary>
    /// A node whose state is saved as bytes (e.g. compiled shader bytecode) and given back to it
    /// when loaded.
    /// </summary>
    public interface IBinaryPersistableNodeInstance
    {
        byte[] PersistObject { get; }

        void LoadObject(byte[] data);
    }
}
