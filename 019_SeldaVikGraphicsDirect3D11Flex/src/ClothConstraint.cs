namespace SeldaVik.Graphics.Direct3D11.Flex
{
    /// <summary>
    /// One cloth constraint between two particles of a mesh, of the kind given.
    /// </summary>
    public struct ClothConstraint
    {
        public int Index0;
        public int Index1;
        public ClothConstraintKind Kind;
    }
}
