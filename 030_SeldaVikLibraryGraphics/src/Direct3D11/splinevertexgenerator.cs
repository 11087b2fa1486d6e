/*
 * Turns any geometry builder into a set of random paths over its mesh. Apply builds the mesh into
 * a triangle appender, derives per-vertex neighbour lists from the triangle indices, then for each
 * spline picks a random start vertex and walks controlPointCount - 1 steps to adjacent vertices.
 * Positions of visited vertices go to the returned spread and their normals to normalBuffer,
 * spline after spline. Optional flags restrict start vertices by height, forbid repeated starts,
 * prefer non-descending steps or avoid stepping straight back.
 */
using SeldaVik.Runtime.Attributes;

namespace SeldaVik.Library.Graphics.Direct3D11
{
   using SeldaVik.Core.Collections;
   using SeldaVik.Core.Graphics.Geometry;
   using SeldaVik.Core.Maths;
   using SharpDX;
   using System;
   using System.Collections.Generic;

   [ServiceImporter]
   public class SplineVertexGenerator : IDisposable
   {
      /// <summary>
      /// Candidate start vertices; it is a field but is cleared and refilled on every Apply call.
      /// </summary>
      List<int> initial = new List<int>();

      TriangleGeometryAppender appender = new TriangleGeometryAppender();

      public SplineVertexGenerator(){ }

      [Metadata("flt.library.graphics.direct3d11.primitives.splinevertexgenerator", "SplineVertex", "Direct3D11", SubCategory = "Generator", Help = "", Author = "daldetro")]
      [Operator(false)][FlowControl("Apply", true)]
      public Spread<Vector3> Apply(IGeometryBuilder builder, ref Spread<Vector3> normalBuffer, int splineCount = 1, int controlPointCount = 4, int seed = 0, bool preventIdenticalInitial = false, bool tryGoUpIfPossible = false, bool tryNoGoBack = false, bool useMaxY = false, float maxYInitial = 1000.0f)
      {
         this.Dispose();

         if (builder != null)
         {
            // With splineCount 2 and controlPointCount 4 both outputs hold 8 points: spline 0
            // fills slots 0 to 3 and spline 1 slots 4 to 7.
            int resultSize = splineCount * controlPointCount;
            var result = new Spread<Vector3>(resultSize);
            // The caller's spread is replaced with a fresh one, even if an empty result is
            // returned later.
            normalBuffer = new Spread<Vector3>(resultSize);

            appender.Reset();
            builder.Construct(appender.AppendVertex, appender.AppendTriangle);
            int[] connections = new int[appender.TotalVertexCount];
            // The index list holds three entries per triangle, so TotalIndexCount / 3 is the
            // triangle count; per-vertex connection counts are filled first because the table
            // build needs them.
            VertexConnections.ComputeConnectionCount(appender.Indices, appender.TotalIndexCount/3, connections);

            VertexConnectionsTable table = VertexConnections.BuildConnectionTable(appender.Indices, appender.TotalIndexCount/3, connections);
            int count = 0;
            int indexA = 0;
            int indexPrevious = 0;

            initial.Clear();
            List<int> used = new List<int>();

            // Start vertices must lie strictly below maxYInitial; a vertex with Y equal to the
            // limit is excluded.
            if(useMaxY)
            {
               for (int i = 0; i < appender.TotalVertexCount; i++)
               {
                  if(appender.Positions[i].Y < maxYInitial)initial.Add(i);
               }
            }
            else
            {
               for (int i = 0; i < appender.TotalVertexCount; i++)
                  initial.Add(i);
            }

            // No candidates means no spline; normalBuffer keeps its allocated size with no data
            // written.
            if(initial.Count == 0) return new Spread<Vector3>();

            for (int split = 0; split < splineCount; split++)
            {
               // Each spline gets its own generator seeded with seed + split, so with seed 0
               // spline 1 always uses seed 1 and the first splines repeat when only splineCount
               // grows.
               Random nrand = new Random(seed + split);

               if (preventIdenticalInitial)
               {
                  // finish when there are no vertices to use
                  if(used.Count == initial.Count)
                     return new Spread<Vector3>();

                  int index = nrand.Next(0, initial.Count);
                  // Rejection sampling: redraws until an unused start appears, which the check
                  // above guarantees exists, though it takes more draws as used fills.
                  while (used.Contains(initial[index]))
                  {
                     index = nrand.Next(0, initial.Count);
                  }
                  indexA = initial[index];
                  // Previous equals the start, so on the first step tryNoGoBack only excludes the
                  // start vertex itself.
                  indexPrevious = indexA;
                  used.Add(indexA);
               }
               else
               {
                  indexA = initial[nrand.Next(0, initial.Count)];
                  indexPrevious = indexA;
               }

               Vector3 pF = appender.Positions[indexA];
               result[count] = pF;
               normalBuffer[count] = appender.Normals[indexA];
               count++;

               for (int iteration = 0; iteration < controlPointCount - 1; iteration++)
               {
                  // Neighbours of the current vertex sit in the flat table from ofs on, and conn *
                  // 2 entries are read there.
                  int ofs = table.vertexStartOffset[indexA];
                  int conn = table.vertexConnectionCount[indexA];

                  if (tryGoUpIfPossible || tryNoGoBack)
                  {
                     List<int> availableIndices = new List<int>();
                     for(int i = ofs; i < ofs + conn*2; i++)
                     {
                        int connectedIndex = table.vertexConnectionTable[i];
                        Vector3 position = appender.Positions[connectedIndex];
                        bool allow = true;
                        // Only strictly lower neighbours are rejected; one at the same height
                        // still counts as going up.
                        if (tryGoUpIfPossible && position.Y < appender.Positions[indexA].Y)
                           allow = false;

                        if (allow && tryNoGoBack && connectedIndex == indexPrevious)
                           allow = false;

                        if(allow)
                        {
                           availableIndices.Add(connectedIndex);
                        }
                     }

                     // If the filters rejected every neighbour, the step falls back to an
                     // unfiltered random neighbour, so every spline always gets its full
                     // controlPointCount points.
                     if(availableIndices.Count > 0)
                     {
                        int i = availableIndices[nrand.Next(0, availableIndices.Count)];

                        Vector3 p = appender.Positions[i];
                        result[count] = p;
                        normalBuffer[count] = appender.Normals[i];
                        count++;
                        // Previous must be updated before the current index moves on, so that
                        // tryNoGoBack on the next step compares against the vertex just left.
                        indexPrevious = indexA;
                        indexA = i;
                     }
                     else
                     {
                        int i = nrand.Next(ofs, ofs + conn*2);
                        int connectedIndex = table.vertexConnectionTable[i];
                        Vector3 p = appender.Positions[connectedIndex];
                        result[count] = p;
                        normalBuffer[count] = appender.Normals[connectedIndex];
                        count++;
                        indexPrevious = indexA;
                        indexA = connectedIndex;
                     }
                  }
                  else
                  {
                     // Without filters each step picks uniformly among the table entries, so a
                     // neighbour listed twice is twice as likely.
                     int i = nrand.Next(ofs, ofs + conn*2);
                     int connectedIndex = table.vertexConnectionTable[i];
                     Vector3 p = appender.Positions[connectedIndex];
                     result[count] = p;
                     normalBuffer[count] = appender.Normals[connectedIndex];
                     count++;
                     indexPrevious = indexA;
                     indexA = connectedIndex;
                  }
               }
            }

            // spread of spline points
            return result;
         }

         // A null builder yields an empty spread and leaves normalBuffer as the caller passed it.
         return new Spread<Vector3>();

      }

      public void Dispose()
      {

      }
   }
}
