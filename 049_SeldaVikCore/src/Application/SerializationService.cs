/*
 * Registry of binary and text serializers keyed by source Guid, kept in two separate dictionaries.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Core.Serialization;

namespace SeldaVik.Core.Application
{
    public class SerializationService : ISerializationService
    {
        public Dictionary<Guid, IBinarySerializable> binarySerializers = new Dictionary<Guid, IBinarySerializable>();
        public Dictionary<Guid, ITextSerializableContent> textSerializers = new Dictionary<Guid, ITextSerializableContent>();

        public void AttachBinarySerializer(Guid source, IBinarySerializable obj)
        {
            // Indexer assignment replaces any serializer already registered for that Guid instead
            // of throwing.
            binarySerializers[source] = obj;
        }

        public void AttachTextSerializer(Guid source, ITextSerializableContent obj)
        {
            textSerializers[source] = obj;
        }
    }
}
