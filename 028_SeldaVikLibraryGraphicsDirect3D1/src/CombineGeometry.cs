/*
 * Merges the geometry from all slices of all builder spreads into one triangle geometry, with one
 * subset per slice, and creates fresh GPU buffers on each call. The object that owns those buffers
 * is kept in a field so that the next call or Dispose can release them.
 */
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Runtime.Attributes;
using SharpDX;
using System;
using System.Collections.Generic;

namespace SeldaVik.Library.Graphics.Direct3D11
{
   [ServiceImporter]
   public class CombineGeometry : IDisposable
   {
      private Direct3D11GraphicsDevice graphicsDevice;
      private IDisposable geometry;
      private Geometry geom;

      public CombineGeometry(Direct3D11GraphicsDevice graphicsDevice)
      {
         if (graphicsDevice == null) throw new ArgumentNullException(nameof(graphicsDevice));
         this.graphicsDevice = graphicsDevice;
      }

      [Metadata("flt.library.graphics.direct3d11.primitives.combine", "CombineBuilders", "Direct3D11", SubCategory = "Geometry", Author = "jdoe", Help = "")]
      [Operator(false)]
      [FlowControl("Apply", true)]
      public Geometry Box([DataCollector]IReadOnlyList<Spread<IGeometryBuilder>> builders,
          bool buildTangents = false)
      {
         // Releases the buffers from the previous call before anything is built, so this node
         // holds at most one set at a time.
         Dispose();

         if (builders.Count > 0)
         {
            var appender = new TriangleGeometryAppender();
            for (var i = 0; i < builders.Count; i++)
               for (var j = 0; j < builders[i].SliceCount; j++)
               {
                  builders[i][j].Construct(appender.AppendVertex, appender.AppendTriangle);
                  // Closing a subset after each builder means that two spreads with 3 and 1 slices
                  // yield 4 subsets.
                  appender.EndSubset();
               }

            //create buffers
            geom = graphicsDevice.GeometryFactory.FromTriangleAppender(appender, buildTangents, out geometry);
         }

         return geom;
      }

      public void Dispose()
      {
         if (geometry != null)
         {
            geometry.Dispose();
            geometry = null;
            geom = null;
         }
      }
   }
}
