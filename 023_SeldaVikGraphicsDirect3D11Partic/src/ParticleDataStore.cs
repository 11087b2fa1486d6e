/*
 * Allocates one GPU structured buffer for each particle attribute enabled in the system
 * properties, together with a read view and a write view over it, and hands them out by attribute.
 * The constructor walks a fixed list of attributes through CreateAttribute, which skips any
 * attribute whose flag is not set, so the three dictionaries end up with the same keys. The
 * getters index the dictionaries directly, so asking for an attribute that was never created
 * throws KeyNotFoundException; callers test HasAttribute first. Dispose releases the views before
 * the buffers and then empties every map.
 */
using System;
using System.Collections.Generic;
using SharpDX.Direct3D11;
using SharpDX;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Manages a collection of <see cref="WriteableStructuredBuffer"/> instances mapping 
    /// <see cref="ParticleAttribute"/> elements based on the the given 
    /// <see cref="ParticleSystemProperties"/> when constructed. 
    /// </summary>
    public sealed class ParticleDataStore : IParticleDataStore, IDisposable
    {
        /// <summary>
        /// Only used to reach the resource factory when buffers are created.
        /// </summary>
        private Direct3D11GraphicsDevice graphicsDevice;

        /// <summary>
        /// Owned buffers, keyed by attribute. GetBuffer exposes them so that other stores, such as
        /// ParticleRegionDataStore, can acquire views over a sub-range of the same memory.
        /// </summary>
        private readonly Dictionary<ParticleAttribute, WriteableStructuredBuffer> buffers = new Dictionary<ParticleAttribute, WriteableStructuredBuffer>();

        /// <summary>
        /// Shader-resource views, one for each entry in buffers. HasAttribute tests this map, so it
        /// reports only attributes that were actually allocated.
        /// </summary>
        private readonly Dictionary<ParticleAttribute, StructuredBufferReadView> readViews = new Dictionary<ParticleAttribute, StructuredBufferReadView>();

        /// <summary>
        /// Unordered-access views created with the option passed to CreateAttribute. The
        /// constructor passes Append for every attribute.
        /// </summary>
        private readonly Dictionary<ParticleAttribute, StructuredBufferWriteView> writeViews = new Dictionary<ParticleAttribute, StructuredBufferWriteView>();

        /// <summary>
        /// Contructor.
        /// </summary>
        /// <param name="graphicsDevice"><see cref="Direct3D11GraphicsDevice"/>.</param>
        /// <param name="properties">Initial <see cref="ParticleSystemProperties"/>.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="graphicsDevice"/>
        /// or <paramref name="properties"/> is null.</exception>
        public ParticleDataStore(Direct3D11GraphicsDevice graphicsDevice, ParticleSystemProperties properties)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            if (properties == null) throw new ArgumentNullException("properties");

            this.graphicsDevice = graphicsDevice;

            // Strides are in bytes: Vector2 is 8, Vector3 is 12, Vector4 is 16, and float and int
            // are 4. Every attribute gets properties.Count elements except Flex_Neighbour.
            CreateAttribute(properties, ParticleAttribute.Position, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Age, properties.Count, sizeof(float), StructuredBufferWriteViewOption.Append);
            // CollisionData packs two Vector3 values and two floats for each particle, giving 2*12
            // + 2*4 = 32 bytes per element.
            CreateAttribute(properties, ParticleAttribute.CollisionData, properties.Count, (2 * Vector3.SizeInBytes) + (2 * sizeof(float)), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Color, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Custom, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.EmitterID, properties.Count, sizeof(int), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Velocity, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Force, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.InitialPosition, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Mass, properties.Count, sizeof(float), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Normals, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.TexCoords, properties.Count, Vector2.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Size, properties.Count, sizeof(float), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.TargetPosition, properties.Count, Vector3.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Smooth_Position, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Density, properties.Count, sizeof(float), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso1, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso2, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Aniso3, properties.Count, Vector4.SizeInBytes, StructuredBufferWriteViewOption.Append);
            // Reserves MaxNeighbours int slots for each particle, so the element count is the
            // product. For example, 1000 particles with 64 neighbours gives 64000 elements of 4
            // bytes, or 256000 bytes.
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour, properties.Count * properties.MaxNeighbours, sizeof(int), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Count, properties.Count, sizeof(int), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Api_To_Int, properties.Count, sizeof(int), StructuredBufferWriteViewOption.Append);
            CreateAttribute(properties, ParticleAttribute.Flex_Neighbour_Int_To_Api, properties.Count, sizeof(int), StructuredBufferWriteViewOption.Append);
        }

        /// <summary>
        /// Creates the buffer and both views for a single attribute, but only when the attribute's
        /// flag is present in properties.Attributes. Otherwise nothing is recorded, and
        /// HasAttribute and the getters treat the attribute as absent. Indexer assignment replaces
        /// any earlier entry under the same key.
        /// </summary>
        private void CreateAttribute(ParticleSystemProperties properties, ParticleAttribute attributeType, int particleCount, int stride, StructuredBufferWriteViewOption writeViewOption)
        {
            if (properties.Attributes.ContainsFlags(attributeType))
            {
                // The buffer holds particleCount elements of stride bytes each, so its total size
                // is particleCount * stride.
                WriteableStructuredBuffer newBuffer = graphicsDevice.ResourceFactory.CreateWriteableStructuredBuffer(particleCount, stride);
                buffers[attributeType] = newBuffer;
                // Both views span the whole buffer. ParticleRegionDataStore uses the ranged
                // overloads instead to cover a slice.
                readViews[attributeType] = newBuffer.AcquireReadView();
                writeViews[attributeType] = newBuffer.AcquireWriteView(writeViewOption);
            }
        }

        /// <summary>
        /// Returns a <see cref="StructuredBufferReadView"/> used to read particle attribute data 
        /// from the shader resource <paramref name="attribute"/>.
        /// </summary>
        /// <param name="attribute">Particle attribute type.</param>
        /// <returns>Read view of the attribute.</returns>
        public StructuredBufferReadView GetReadView(ParticleAttribute attribute) 
            => readViews[attribute];

        /// <summary>
        /// Returns a <see cref="StructuredBufferWriteView"/> used to write particle attribute data 
        /// from the unorderded access resource <paramref name="attribute"/>.
        /// </summary>
        /// <param name="attribute">Particle attribute type.</param>
        /// <returns>Write view of the attribute.</returns>
        public StructuredBufferWriteView GetWriteView(ParticleAttribute attribute)
            => writeViews[attribute];

        /// <summary>
        /// Returns the <see cref="WriteableStructuredBuffer"/> of the given attribut type.
        /// </summary>
        /// <param name="attribute">Particle attribute type.</param>
        /// <returns>Attribute buffer.</returns>
        public WriteableStructuredBuffer GetBuffer(ParticleAttribute attribute)
            => buffers[attribute];

        /// <summary>
        /// Release this instance's resources.
        /// </summary>
        public void Dispose()
        {
            // Views are disposed before the buffers they were acquired from.
            foreach (var wv in writeViews.Values)
            {
                wv.Dispose();
            }

            foreach (var rv in readViews.Values)
            {
                rv.Dispose();
            }

            foreach (var bv in buffers.Values)
            {
                bv.Dispose();
            }

            // After clearing, HasAttribute returns false for every attribute, and a second Dispose
            // finds nothing left to release.
            writeViews.Clear();
            readViews.Clear();
            buffers.Clear();
        }

        /// <summary>
        /// Test if the given <paramref name="attribute"/> is contained in the data store.
        /// </summary>
        /// <param name="attribute">Particle attribute type.</param>
        /// <returns></returns>
        public bool HasAttribute(ParticleAttribute attribute) 
            => readViews.ContainsKey(attribute);
    }
}
