/*
 * Registers binary or text serializable objects under a Guid source identifier.
 */
namespace SeldaVik.Core.Serialization
{
    using System;

    public interface ISerializationService
    {
        void AttachBinarySerializer(Guid source, IBinarySerializable obj);
        void AttachTextSerializer(Guid source, ITextSerializableContent obj);
    }
}
