using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX.Direct3D11;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    /// <summary>
    /// Uses subregion values from an <see cref="IParticleDataStore"/> to partition particles
    /// into a subregion to be used individually. Each instnace uses different shader sub resource 
    /// objects from the given <see cref="ParticleDataStore"/>.
    /// </summary>
    public sealed class ParticleRegionDataStore : IParticleDataStore, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        private readonly Dictionary<ParticleAttribute, StructuredBufferReadView> readViews = new Dictionary<ParticleAttribute, StructuredBufferReadView>();

        private readonly Dictionary<ParticleAttribute, StructuredBufferWriteView> writeViews = new Dictionary<ParticleAttribute, StructuredBufferWriteView>();
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="graphicsDevice">Current <see cref="Direct3D11GraphicsDevice"/>.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="graphicsDevice"/>
        /// is null.</exception>
        public ParticleRegionDataStore(Direct3D11GraphicsDevice graphicsDevice, ParticleDataStore mainDataStore, int firstElement, int elementCount)
        {
            // mainDataStore is not null-checked and is used at once; firstElement and elementCount
            // are passed to the views unvalidated.
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");

            this.graphicsDevice = graphicsDevice;

            // Flex attributes, TexCoords and Normals-adjacent extras are partly absent here; only
            // the listed attributes get region views, so HasAttribute is false for the rest even
            // if the main store has them.
            CreateAttribute(mainDataStore, ParticleAttribute.Position, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Age, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.CollisionData, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Color, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Custom, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.EmitterID, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Force, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Velocity, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.InitialPosition, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Mass, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Normals, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.Size, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
            CreateAttribute(mainDataStore, ParticleAttribute.TargetPosition, firstElement, elementCount, StructuredBufferWriteViewOption.Append);
        }

        private void CreateAttribute(ParticleDataStore mainDataStore, ParticleAttribute attributeType, int firstElement, int elementCount, StructuredBufferWriteViewOption writeViewOption)
        {
            if (mainDataStore.HasAttribute(attributeType))
            {
                // The buffer belongs to the main store; only the sub-range views acquired here are
                // owned by this instance.
                WriteableStructuredBuffer buffer = mainDataStore.GetBuffer(attributeType);
                readViews[attributeType] = buffer.AcquireReadView(firstElement, elementCount);
                writeViews[attributeType] = buffer.AcquireWriteView(firstElement, elementCount, writeViewOption);
            }
        }

        /// <summary>
        /// Returns the <see cref="StructuredBufferReadView"/> of a registered <see cref="ParticleAttribute"/>.
        /// </summary>
        /// <param name="attribute">Attribute to be queryied.</param>
        public StructuredBufferReadView GetReadView(ParticleAttribute attribute) => readViews[attribute];
        /// <summary>
        /// Returns the <see cref="StructuredBufferWriteView"/> of a registered <see cref="ParticleAttribute"/>.
        /// </summary>
        /// <param name="attribute">Attribute to be queryied.</param>
        public StructuredBufferWriteView GetWriteView(ParticleAttribute attribute) => writeViews[attribute];

        /// <summary>
        /// Drops all internal resources.
        /// </summary>
        public void Dispose()
        {
            foreach (var wv in writeViews.Values)
            {
                wv.Dispose();
            }

            foreach (var rv in readViews.Values)
            {
                rv.Dispose();
            }

            writeViews.Clear();
            readViews.Clear();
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
