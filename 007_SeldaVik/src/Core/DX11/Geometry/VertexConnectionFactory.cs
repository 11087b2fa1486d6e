/*
 * Inverts a triangle index list into per-vertex triangle lists: it counts each vertex's
 * references, turns the counts into start offsets, then copies every triangle into the range of
 * each of its corners.
 */
using SharpDX;

namespace SeldaVik.Core.DX11.Geometry
{
    public class VertexConnectionFactory
    {
        /// <summary>
        /// Builds a raw vertex connection descripted as a list of triangles per vertex.
        /// </summary>
        /// <param name="indices">The source mesh geometry indices.</param>
        /// <param name="vertexCount">The vertex count.</param>
        /// <returns>A set of offset tables.</returns>
        public static VertexConnectionOffsetTables BuildVertexConnections(int[] indices, int vertexCount)
        {
            // first count number of connections
            var vcount = new int[vertexCount];
            var vtable = new int[vertexCount];

            for (int i = 0;i<indices.Length;i++)
            {
                // Each index adds one slot for its vertex; an index at or above vertexCount
                // throws.
                vcount[indices[i]]++;
            }

            int maxcount = 0;
            int offset = 0;

            for (int j = 0; j < vtable.Length; j++)
            {
                vtable[j] = offset;

                offset += vcount[j];
                maxcount += vcount[j];
                
            }
            
            // Slots total indices.Length, one per corner; foffset counts the slots already filled
            // for each vertex.
            var datatable =  new Int3[maxcount];
            var foffset = new int[vertexCount];

            unsafe
            {
                fixed (int* pIndices = &indices[0])
                {
                    // Reads the indices as indices.Length / 3 consecutive Int3 triangles; an empty
                    // array fails at indices[0].
                    var buffer = (Int3*)pIndices;
                    

                    for (int f = 0; f < indices.Length / 3; f++)
                    {
                        var value = buffer[f];


                        int cur = foffset[value.X];
                        int vof = vtable[value.X];

                        // Example: indices {0,1,2, 2,1,3} give counts {1,2,2,1} and offsets
                        // {0,1,3,5}; (0,1,2) fills slots 0, 1 and 3, then (2,1,3) fills slots 4, 2
                        // and 5.
                        datatable[cur + vof] = value;
                        foffset[value.X]++;

                        cur = foffset[value.Y];
                        vof = vtable[value.Y];

                        datatable[cur + vof] = value;
                        foffset[value.Y]++;

                        cur = foffset[value.Z];
                        vof = vtable[value.Z];

                        datatable[cur + vof] = value;
                        foffset[value.Z]++;

                    }
                }
            }


            return new VertexConnectionOffsetTables(vtable,vcount, datatable);
        }
    }
}
