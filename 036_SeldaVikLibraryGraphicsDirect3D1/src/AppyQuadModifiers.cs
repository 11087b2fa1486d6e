/*
 * Quad counterpart of the triangle apply node. It builds a quad-primitive GPU geometry store from
 * a QuadGeometry, loads it, runs the modifier delegates, then triangulates it. It returns the
 * store's Geometry along with the quad index and generation views. The store and its
 * GeometryModifierContext are created on first use and rebuilt as a pair when any layout parameter
 * changes. The BaseShaders collection is taken in the constructor and released in Dispose.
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
    public class AppyQuadModifiers : IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private GpuGeometryDataStore geometry;

        private BaseShaders baseShaders;
        private GeometryModifierContext modifierContext;

        public AppyQuadModifiers(Direct3D11GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));
            this.graphicsDevice = graphicsDevice;
            this.baseShaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<BaseShaders>(SchaderCollectionStorage.PreferShared);
        }

        [MetadataAttribute("flt.library.graphics.direct3d11.gpugeometry.applyquadmodifiers", "ApplyModifiers", "Direct3D11", SubCategory = "Geometry.Quad", Author = "daldetro", Help = "")]
        [OperatorAttribute(false)]
        [OrderAttribute(-1)]
        public Geometry This(QuadGeometry sourceGeometry, out RawBufferReadView quadIndexBuffer, out RawBufferReadView quadGenerationBuffer, Spread<GeometryModifierDelegate> modifiers, int maxVertexCount = 65536, int maxIndexCount = 65536, int vertexWeightChannelCount = 0, int faceWeightChannelCount = 0,
            bool enableTexCoord = false, bool enableTangents = false, bool enableObjectId = false, bool enabled = true, bool enableIfNull = true)
        {
            // Unlike the triangle version, a null source returns nulls even when a store from an
            // earlier call exists.
            if (sourceGeometry != null)
            {
                // With enabled=false and enableIfNull=false on the first call, no store is built,
                // so the null-conditional reads below yield null outputs.
                if (enabled || (geometry == null & enableIfNull))
                {
                    if (this.geometry != null)
                    {
                        var geo = this.geometry.Description;
                        // Any mismatch between the requested and current layout means the buffers
                        // no longer fit, so the store and its context are rebuilt.
                        if (geo.MaxIndexCount != maxIndexCount ||
                            geo.MaxVertexCount != maxVertexCount ||
                            geo.FaceWeightChannelCount != faceWeightChannelCount ||
                            geo.VertexWeightChannelCount != vertexWeightChannelCount ||
                            geo.EnableTexCoord != enableTexCoord ||
                            geo.EnableObjectId != enableObjectId ||
                            geo.EnableTangentFrame != enableTangents)
                        {
                            Core.Utilities.SafeDispose(ref this.geometry);
                            Core.Utilities.SafeDispose(ref this.modifierContext);
                        }
                    }

                    if (this.geometry == null)
                    {
                        // Created with the Quad primitive kind so InitializeQuad can load quad
                        // faces.
                        this.geometry = new GpuGeometryDataStore(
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
                                baseShaders, GpuGeometryPrimitiveKind.Quad
                            );

                        // The new context wraps the new store, so modifiers dispatch against the
                        // current buffers.
                        this.modifierContext = new GeometryModifierContext(
                            graphicsDevice, this.geometry,
                            graphicsDevice.GraphicsContext);                        
                    }

                    // Quads are loaded first, then modified as quads, and only then triangulated.
                    // Triangulating earlier would give the modifiers triangles instead of quad
                    // faces.
                    geometry.InitializeQuad(graphicsDevice.GraphicsContext, sourceGeometry);
                    modifiers.ApplyAll(modifierContext);
                    geometry.Triangulate(graphicsDevice.GraphicsContext);
                }
                // The null-conditional reads cover the case where processing was skipped and no
                // store exists yet.
                quadIndexBuffer = geometry?.ReadIndexBufferView;
                quadGenerationBuffer = geometry?.ReadGenerationBufferView;

                return this.geometry?.Geometry;
            }
            else
            {
                quadIndexBuffer = null;
                quadGenerationBuffer = null;

                return null;
            }
            
        }


        /// <summary>
        /// Disposes the store and the context, then returns the shared shader collection to the
        /// factory.
        /// </summary>
        public void Dispose()
        {
            Core.Utilities.SafeDispose(ref this.geometry);
            Core.Utilities.SafeDispose(ref this.modifierContext);
            this.graphicsDevice.ShaderCollectionFactory.Release(this.baseShaders);
        }
    }
}
