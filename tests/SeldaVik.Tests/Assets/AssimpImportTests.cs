/*
 * Writes a one-quad OBJ file to a uniquely named temp file and builds an AssimpStaticMeshesNode by
 * hand inside a fresh main graph's root patch. Setting the node's File parameter is enough for its
 * Output to hold the imported geometry, which is read straight back. The GPU buffers are then read
 * back to check the positions, normals, triangulated indices, texture coordinate attribute and
 * bounding box.
 */
using System;
using System.IO;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Application;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graph.Model.Root;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.AssimpImporter;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Tests.Graphics;
using SharpDX;
using Xunit;
using Zio.FileSystems;

namespace SeldaVik.Tests.Assets
{
    /// <summary>
    /// An OBJ file imported by the Assimp static geometry node (on the Assimp stand-in)
    /// into one geometry a mesh, its buffers holding the file's vertices and faces.
    /// </summary>
    public class AssimpImportTests
    {
        /// <summary>
        /// Hands out whatever Make builds and ignores the requested id and types, so the node
        /// builder gets exactly the instance the test constructed.
        /// </summary>
        private sealed class Provider : INodeInstanceProvider
        {
            public Func<object> Make;
            public object GetInstance(Guid id, Type t) => Make();
            public object GetInstance(Guid id, Type t, Type s) => Make();
        }

        [Fact]
        public void StaticGeometryNodeImportsAnObjQuadAsTwoTriangles()
        {
            // A fresh Guid in the name keeps parallel or repeated runs from sharing one file; the
            // finally block removes it.
            var path = Path.Combine(Path.GetTempPath(), "seldavik-quad-" + Guid.NewGuid().ToString("N") + ".obj");
            // One face with four corners, so the importer has to triangulate it into two
            // triangles.
            File.WriteAllText(path, "o quad\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\nf 1/1 2/2 3/3 4/4\n");
            try
            {
                var graphicsDevice = Direct3D11DeviceReadbackTests.CreateDevice();
                var disk = new PhysicalFileSystem();
                // The single physical disk file system fills all four slots of the provider, so
                // the absolute temp path is read straight from disk.
                var files = new FileSystemProvider(disk, disk, disk, disk);
                var logger = new CompositeLogger();
                // The global lister gets an empty lister array, so no nodes are found by scanning;
                // the node is registered by hand through the metadata below.
                var patch = (IInternalPatch)new MainGraphFactory(new FlareApplicationContext(logger, AppMode.Embedded), new GlobalNodeLister(logger, new INodeLister[0])).Create().RootPatch;
                var type = typeof(AssimpStaticMeshesNode);
                // Metadata is built directly rather than found by system name, and its builder
                // wraps the Provider so the created instance holds this test's device and file
                // provider.
                var meta = new NodeMetadata(new RootPatchNodeAttribute { Name = type.Name, SystemName = "test." + type.Name }, typeof(RootPatch),
                    new AssemblyTypeNodeBuilder(new Provider { Make = () => new AssimpStaticMeshesNode(graphicsDevice, files) }, type));
                var node = patch.CreateNode(null, new NodeCreationArgs(type.Name, 0, 0), new NodeInstanceCreationArguments(meta));

                ((INodeParameter<string>)((Node)node).Parameters.Single(p => p.Name == "File")).Value = path;

                // Output is read right after File is set, so the test relies on the import running
                // during that assignment.
                var geometries = ((IDataSource<Spread<Geometry>>)node.Pins.Single(p => p.Name == "Output").RawInstance).Value;
                Assert.Equal(1, geometries.SliceCount);
                var geometry = geometries[0];
                var readback = graphicsDevice.GraphicsContext.ReadbackPipeline;
                Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0), new Vector3(0, 1, 0) },
                    readback.ReadBufferDebug<Vector3>(geometry.VertexBuffers[0].Buffer));
                // The file has no normals: each corner takes its face's, which the left-handed
                // conversion turns to -Z as it flips the winding order.
                Assert.All(readback.ReadBufferDebug<Vector3>(geometry.VertexBuffers[1].Buffer), n => Assert.Equal(-Vector3.UnitZ, n));
                // The quad becomes the fan (0,1,2),(0,2,3), and with its winding flipped each
                // triangle swaps its last two indices, giving 0,2,1 and 0,3,2.
                Assert.Equal(new uint[] { 0, 2, 1, 0, 3, 2 }, readback.ReadBufferDebug<uint>(geometry.IndexBufferView.Value.Buffer));
                Assert.True(geometry.HasAttribute("TEXCOORD"));
                // The box spans the smallest and largest corners, (0,0,0) and (2,1,0); it is flat
                // in Z because every vertex has z = 0.
                Assert.Equal(new BoundingBox(Vector3.Zero, new Vector3(2, 1, 0)), geometry.BoundingBox);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
