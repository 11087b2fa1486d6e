namespace SeldaVik.DX11.Interfaces
{
    using FeralTic.DX11.Resources;
    using SeldaVik.DX11.SceneGraph;

    /// <summary>
    /// Defines an object able to build a Lookup table used by indexable renderer
    /// </summary>
    public interface ILookupTableObject
    {
        /// <summary>
        /// Takes a data object and build a lookup table
        /// </summary>
        /// <param name="renderObjet"></param>
        void Update(IRenderObject renderObjet, SceneGraphSettings scene);

        /// <summary>
        /// Gets a lookup table (usefull for sprite animation)
        /// </summary>
        DX11StructuredBuffer LookupTable { get; }

        /// <summary>
        /// Gets an Counter on the lookup
        /// </summary>
        DX11RawBuffer LookupCounterBuffer { get; }

        /// <summary>
        /// Gets an boolean specifiing if the ILookupTableObject provides his own instanceCount.
        /// </summary>
        bool CustomCounter { get; }
    }
}
