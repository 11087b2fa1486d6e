/*
 * Runs a chain of geometry modifiers on the GPU over a copy of a source geometry and returns the
 * result together with views of its index and generation buffers. The node keeps one
 * GpuGeometryDataStore and one GeometryModifierContext bound to it across calls. Both are created
 * lazily in This, rebuilt together when the buffer limits change, and disposed together. The
 * shaders come from the injected factory and are given back in Dispose.
 */
using SeldaVik.Graphics.Direct3D11;
using System;
using System.ComponentModel.Composition;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core;
using SeldaVik.Graphics.Direct3D11.GpuGeometry;
using SeldaVik.Core.Collections;

namespace SeldaVik.Library.Graphics.Direct3D11
{
   [ServiceImporter]
   public class AppyModifiers : IDisposable
   {
      private SeldaVik.Graphics.Direct3D11.Direct3D11GraphicsDevice graphicsDevice;
      private ShaderCollectionFactory shaderCollectionFactory;

      /// <summary>
      /// Holds the modified geometry between calls, so while the node is disabled its last result
      /// keeps being returned.
      /// </summary>
      private GpuGeometryDataStore geometry;
      private BaseShaders baseShaders;
      /// <summary>
      /// Built over the current store, so it has to be replaced whenever the store is replaced.
      /// </summary>
      private GeometryModifierContext modifierContext;

      public AppyModifiers(
         Direct3D11GraphicsDevice graphicsDevice,
         ShaderCollectionFactory shaderCollectionFactory)
      {
         if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
         this.graphicsDevice = graphicsDevice;
         this.shaderCollectionFactory = shaderCollectionFactory;

         // The base shader set is taken from the factory once, here, and handed to every store
         // this node creates. Dispose releases it back to the factory.
         baseShaders = this.shaderCollectionFactory.CreateShaderCollection(() => BaseShaders.Create(graphicsDevice));
      }

      [Metadata("flt.library.graphics.direct3d11.gpugeometry.applymodifiers", "ApplyModifiers", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [Order(-1)]//always modify first when possible
      public Geometry This(
         out RawBufferReadView indexBufferView,
         out RawBufferReadView generationBufferView,
         Geometry sourceGeometry,
         Spread<GeometryModifierDelegate> modifiers,
         int maxVertexCount = 65536,
         int maxIndexCount = 65536,
         int vertexWeightChannelCount = 0,
         int faceWeightChannelCount = 0,
         bool enableTexCoord = false,
         bool enabled = true,
         bool enableIfNull = true//enabled when no geometry exists yet
         )
      {
         // A null source always yields null outputs, even when a store from an earlier call still
         // exists.
         if (sourceGeometry != null)
         {
            var update_geometry = enabled;
            if (!enabled)
            {
               // While disabled, work happens only to fill an empty store. With enabled false and
               // enableIfNull true, the first call builds the geometry once and later calls reuse
               // it unchanged.
               update_geometry = geometry == null && enableIfNull;
            }

            if (update_geometry)
            {
               if (geometry != null)
               {
                  var desc = geometry.Description;
                  // Any difference in the index or vertex limits, the weight channel counts or the
                  // texture coordinate flag means the store's buffers no longer fit. Store and
                  // context are then dropped and rebuilt below.
                  if (!(
                     desc.MaxIndexCount == maxIndexCount &&
                     desc.MaxVertexCount == maxVertexCount &&
                     desc.FaceWeightChannelCount == faceWeightChannelCount &&
                     desc.VertexWeightChannelCount == vertexWeightChannelCount) ||
                     desc.EnableTexCoord != enableTexCoord)
                  {
                     Utilities.SafeDispose(ref geometry);
                     Utilities.SafeDispose(ref modifierContext);
                  }
               }
               if (geometry == null)
               {
                  geometry = new GpuGeometryDataStore(
                     graphicsDevice,
                     new GpuGeometryDescription()
                     {
                        MaxIndexCount = maxIndexCount,
                        MaxVertexCount = maxVertexCount,
                        EnableColor = false,//we don't output any colors atm
                        EnableTexCoord = enableTexCoord,
                        VertexWeightChannelCount = vertexWeightChannelCount,
                        FaceWeightChannelCount = faceWeightChannelCount,
                     },
                     baseShaders);

                  modifierContext = new GeometryModifierContext(graphicsDevice, geometry, graphicsDevice.GraphicsContext);
               }

               // Loads the source into the store first; the modifiers then work on that data
               // through the context.
               geometry.Initialize(graphicsDevice.GraphicsContext, sourceGeometry);

               // Every modifier in the spread receives the same context, which targets the store
               // that was just initialized.
               modifiers.ApplyAll(modifierContext);
            }

            // Also reached when updating was skipped, in which case a store from an earlier call
            // still supplies the outputs.
            if (geometry != null)
            {
               generationBufferView = geometry.generationBufferRead.ReadView;
               indexBufferView = geometry.indexBufferRead.ReadView;
               return geometry.Geometry;
            }
         }

         indexBufferView = null;
         generationBufferView = null;
         return null;
      }

      public void Dispose()
      {
         // Store and context are released together because the context was built over the store.
         Utilities.SafeDispose(ref geometry);
         Utilities.SafeDispose(ref modifierContext);

         shaderCollectionFactory.Release(baseShaders);
      }
   }
}
