/*
 * Loads every mesh of one model file into GPU geometry, exposed as a spread output together with
 * the time the load took. AssignContainer must run first: it creates the output, the load-time
 * source and the File parameter, and subscribes to the parameter's change event. Each change of
 * the path releases the resources from the previous load and empties the spread. If the file
 * exists on the physical file system, the handler then imports it through Assimp and builds one
 * Geometry per mesh. Evaluate does nothing; all work happens in the change handler.
 */
using Assimp;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.Diagnostics;
using System.IO;
using Zio;
using IFileSystem = Zio.IFileSystem;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.assimp.staticmeshesassimp", Name = "StaticGeometry", Category = "Assimp", SubCategory = "", Author = "daldetro", Help = "")]
    public class AssimpStaticMeshesNode : IRootNodeInstance
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;
        private INodeParameter<string> file;
        private IDataSource<Spread<Geometry>> outputs;
        private IDataSource<float> loadTime;
        /// <summary>
        /// Starts as an empty array, so disposing before any load has nothing to release; after a
        /// load it holds one entry per mesh, each filled by AssimpGeometryBuilder.Load.
        /// </summary>
        private IDisposable[] toDispose = new IDisposable[0];
        public AssimpStaticMeshesNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            outputs = container.CreateDataSource<Spread<Geometry>>(new PropertyMetadata("Output"));
            loadTime = container.CreateDataSource<float>(new PropertyMetadata("Load Time"));
            file = container.CreateParameter("File", "").SetStringType(StringType.File);
            file.ValueChanged += File_ValueChanged;
            // The spread is created once here and reused; later loads only resize and refill it.
            outputs.Value = new Spread<Geometry>();
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            Utilities.SafeDisposeAll(toDispose);
            // Emptying the spread before the existence check means a missing file leaves an empty
            // output rather than geometry whose resources were just released.
            outputs.Value.SliceCount = 0;

            IFileSystem currentFileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Physical);
            UPath path = currentFileSystem.ConvertPathFromInternal(file.Value);
            if (currentFileSystem.FileExists(path))
            {
                try
                {
                    Stopwatch sw = Stopwatch.StartNew();
                    using (Stream fileStream = currentFileSystem.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        var importer = new Assimp.AssimpImporter();
                        var postProcessSteps = PostProcessPreset.TargetRealTimeQuality;
                        // These flags are passed to the importer and applied to the loaded scene.
                        postProcessSteps |= PostProcessPreset.ConvertToLeftHanded;
                        
                        // The extension, with its leading dot, is passed as the format hint
                        // because the importer reads from a stream and has no file name to go by.
                        string extension = currentFileSystem.GetFileEntry(path).ExtensionWithDot;

                        Scene scene = importer.ImportFileFromStream(fileStream, postProcessSteps, extension);

                        toDispose = new IDisposable[scene.MeshCount];
                        // Slice i matches scene mesh i; e.g. a scene with 3 meshes gives slices 0
                        // to 2 and a three-entry disposal array.
                        outputs.Value.SliceCount = scene.MeshCount;

                        for (int i = 0; i < scene.MeshCount; i++)
                        {
                            outputs.Value[i] = AssimpGeometryBuilder.Load(graphicsDevice, scene.Meshes[i], out toDispose[i]);
                        }
                    }
                    sw.Stop();
                    // The measured time covers opening the file, importing and building the
                    // geometry, reported in milliseconds.
                    loadTime.Value = (float)sw.Elapsed.TotalMilliseconds;
                }
                catch (Exception exe)
                {
                    // On failure only the message is written to the console, and the load time is
                    // not updated.
                    Console.WriteLine(exe.Message);
                }
            }
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
            Utilities.SafeDisposeAll(toDispose);
        }
    }
}
