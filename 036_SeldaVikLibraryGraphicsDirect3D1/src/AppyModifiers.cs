/*
 * Builds a GPU triangle geometry store from a source geometry, runs a spread of modifier delegates
 * on it, and returns the resulting geometry with its index, generation and weight views and
 * dispatchers. The constructor takes a shared BaseShaders collection. This creates a
 * GpuGeometryDataStore and a GeometryModifierContext tied to it when they are first needed, and
 * disposes and recreates both when any layout parameter changes. On each enabled evaluation the
 * store is re-initialized from the source before the modifiers run through the context. Dispose
 * frees the store and the context and returns the shader collection to the factory.
 */
using System;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders;
using BaseShaders = SeldaVik.Graphics.Direct3D11.GpuGeometry.Shaders.BaseShaders;
using SeldaVik.Runtime.Attributes;
using SharpDX;
namespace SeldaVik.Library.Graphics.Direct3D11
{
	[ServiceImporter]
	public class AppyModifiers : IDisposable
	{
        private Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// The store owned by this node, built on first use and rebuilt when the requested layout
        /// differs from its description.
        /// </summary>
        private GpuGeometryDataStore geometry;

        /// <summary>
        /// Requested as PreferShared and handed back through ShaderCollectionFactory.Release in
        /// Dispose rather than disposed directly.
        /// </summary>
        private BaseShaders baseShaders;
        /// <summary>
        /// Passed to every modifier delegate and built around the current store, so it is disposed
        /// and recreated together with the store.
        /// </summary>
        private GeometryModifierContext modifierContext;

        /// <summary>
        /// These same spread instances are resized and returned through the out parameters on every
        /// call, so a caller holding them sees their contents change on the next evaluation.
        /// </summary>
        private Spread<RawBufferReadView> vertexWeights = new Spread<RawBufferReadView>();
        private Spread<RawBufferReadView> faceWeights = new Spread<RawBufferReadView>();

        public AppyModifiers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
            this.baseShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>(SchaderCollectionStorage.PreferShared);
        }

        [MetadataAttribute("flt.library.graphics.direct3d11.gpugeometry.applymodifiers", "ApplyModifiers", "Direct3D11", SubCategory = "Geometry", Author = "daldetro", Help="")]
        [OperatorAttribute(false)][OrderAttribute(-1)]
        public Geometry This(out RawBufferReadView indexBufferView, out RawBufferReadView generationBufferView, out Spread<RawBufferReadView> vertexWeightsView,
            out Spread<RawBufferReadView> faceWeightsView, out Dispatcher vertexDispatcher, out Dispatcher indexDispatcher,
            Geometry sourceGeometry, Spread<GeometryModifierDelegate> modifiers, int maxVertexCount = 65536, int maxIndexCount = 65536, int vertexWeightChannelCount = 0, int faceWeightChannelCount = 0,
            bool enableTexCoord = false, bool enableTangents = false, bool enableObjectId = false, bool enabled = true, bool enableIfNull = true)
        {
            // With no source geometry nothing is produced. With a source, output comes from an
            // existing store, or a new one when enabled or enableIfNull permits it. Example:
            // enabled=false, enableIfNull=false and no store yet leads to the else branch and null
            // outputs.
            if (sourceGeometry != null && (geometry != null || enabled || enableIfNull))
            {

                // The store is refreshed only when enabled, or when no store exists yet and
                // enableIfNull is set. With enabled=false and an existing store, the modifiers are
                // not re-run and the previous result is returned.
                if (enabled || (geometry == null & enableIfNull))
                {
                    if (this.geometry != null)
                    {
                        var geo = geometry.Description;
                        // A store whose buffers differ in size, weight channels or vertex
                        // attributes cannot be reused. For example, raising maxVertexCount from
                        // 65536 to 131072 forces a rebuild.
                        if (geo.MaxIndexCount != maxIndexCount ||
                            geo.MaxVertexCount != maxVertexCount ||
                            geo.FaceWeightChannelCount != faceWeightChannelCount ||
                            geo.VertexWeightChannelCount != vertexWeightChannelCount ||
                            geo.EnableTexCoord != enableTexCoord ||
                            geo.EnableObjectId != enableObjectId ||
                            geo.EnableTangentFrame != enableTangents)
                        {
                            // The context is disposed along with the store it was built around.
                            Core.Utilities.SafeDispose(ref geometry);
                            Core.Utilities.SafeDispose(ref this.modifierContext);
                        }
                    }

                    if (this.geometry == null)
                    {
                        // Triangle primitive store; colour is always disabled here.
                        geometry = new GpuGeometryDataStore(
                                graphicsDevice,
                                new GpuGeometryDescription()
                                {
                                    MaxIndexCount = maxIndexCount,
                                    MaxVertexCount = maxVertexCount,

                                    EnableColor = false,
                                    EnableTexCoord = enableTexCoord,
                                    EnableObjectId = enableObjectId,
                                    EnableTangentFrame = enableTangents,

                                    VertexWeightChannelCount = vertexWeightChannelCount,
                                    FaceWeightChannelCount = faceWeightChannelCount
                                },
                                baseShaders, GpuGeometryPrimitiveKind.Triangle
                            );


                        // Modifiers reach the store and the device's graphics context through this
                        // context.
                        modifierContext = new GeometryModifierContext(
                            graphicsDevice, geometry,
                            graphicsDevice.GraphicsContext);
                    }

                    // Source data is loaded before the modifiers are applied, because the
                    // modifiers read and write the store through the context.
                    geometry.Initialize(graphicsDevice.GraphicsContext, sourceGeometry);
                    modifiers.ApplyAll(modifierContext);
                }



                // These reads also run when processing was skipped, so an earlier result is
                // re-exposed unchanged.
                generationBufferView = geometry.ReadGenerationBufferView;
                indexBufferView = geometry.ReadIndexBufferView;

                // The vertex weight count comes from the description, while the face weights below
                // use the store's IndexWeightChannelCount.
                vertexWeights.SliceCount = geometry.Description.VertexWeightChannelCount;
                for (int i = 0; i < geometry.Description.VertexWeightChannelCount; i++)
                {
                    vertexWeights[i] = geometry.GetVertexWeightBuffer(i).ReadView;
                }

                faceWeights.SliceCount = geometry.IndexWeightChannelCount;
                for (int i = 0; i < geometry.IndexWeightChannelCount; i++)
                {
                    faceWeights[i] = geometry.GetIndexWeightReadView(i);
                }

                vertexWeightsView = this.vertexWeights;
                faceWeightsView = this.faceWeights;

                vertexDispatcher = geometry.vertexDispatcher;
                indexDispatcher = geometry.indexDispatcher;
                return geometry.Geometry;
            }
            else
            {
                // The weight spreads are emptied rather than nulled, so consumers still receive a
                // spread with zero slices.
                indexBufferView = null;
                generationBufferView = null;

                vertexWeights.SliceCount = 0;
                faceWeights.SliceCount = 0;

                vertexWeightsView = vertexWeights;
                faceWeightsView = faceWeights;

                vertexDispatcher = null;
                indexDispatcher = null;
                return null;
            }
        }

        /// <summary>
        /// Disposes the store and the context, then releases the shared shader collection back to
        /// the factory.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.geometry);
            Core.Utilities.SafeDispose(ref this.modifierContext);

            this.graphicsDevice.ShaderCollectionFactory.Release(this.baseShaders);
        }
    }
}
