using System;

namespace SeldaVik.Runtime.Serialization
{
    /// <summary>
    /// Common interface for untyped serialization declarations.
    /// </summary>
    public interface IUntypeSerializer
    {
        /// <summary>
        /// Serialize a object to a string.
        /// </summary>
        /// <param name="source">Value to serialize.</param>
        /// <returns>string with serialized value.</returns>
        string Serialize(object source);

        /// <summary>
        /// Deserialize a string to an object.
        /// </summary>
        /// <param name="data">String serialized data to DeSerialize into value.</param>
        /// <returns>Deserialized value.</returns>
        object DeSerialize(string data);
    }
}
