/*
 * Loads every model file in a chosen folder and joins all their meshes into a single geometry
 * spread, along with the total load time. As in the single-file node, all work runs in the
 * parameter's change handler, which AssignContainer subscribes; here the parameter holds a folder
 * path. On each change the previous GPU resources are released and the spread is cleared. If the
 * folder exists, each file in it is imported with the same post-processing flags, and its meshes
 * are built into geometry and collected in order. Evaluate does nothing.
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
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Zio;
using IFileSystem = Zio.IFileSystem;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.assimp.staticmeshesassimpsequence", Name = "StaticGeometry", Category = "Assimp", SubCategory = "Sequence", Author = "daldetro", Help = "")]
    public class AssimpStaticMeshesSequenceNode : IRootNodeInstance
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;
        private INodeParameter<string> file;
        private IDataSource<Spread<Geometry>> outputs;
        private IDataSource<float> loadTime;
        private IDisposable[] toDispose = new IDisposable[0];
        public AssimpStaticMeshesSequenceNode(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            outputs = container.CreateDataSource<Spread<Geometry>>(new PropertyMetadata("Output"));
            loadTime = container.CreateDataSource<float>(new PropertyMetadata("Load Time"));
            // The parameter is typed as a folder path even though the field keeps the name file.
            file = container.CreateParameter("Folder", "").SetStringType(StringType.Folder);
            file.ValueChanged += File_ValueChanged;
            outputs.Value = new Spread<Geometry>();
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            Utilities.SafeDisposeAll(toDispose);
            outputs.Value.SliceCount = 0;

            IFileSystem currentFileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Physical);
            UPath path = currentFileSystem.ConvertPathFromInternal(file.Value);
            if (currentFileSystem.DirectoryExists(path))
            {
                try
                {
                    // Geometry and disposables are gathered in two parallel lists, so entry n of
                    // each comes from the same mesh; the spread is filled only after all files are
                    // read.
                    List<Geometry> geomss = new List<Geometry>();
                    List<IDisposable> disposables = new List<IDisposable>();
                    // Only files directly inside the folder are enumerated, and each is handed to
                    // the importer whatever its extension.
                    var files = currentFileSystem.EnumerateFiles(path);
                    Stopwatch sw = Stopwatch.StartNew();
                    // Inside this loop, file is the enumerated path, not the parameter field.
                    foreach (var file in files)
                    {
                        using (Stream fileStream = currentFileSystem.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            var importer = new Assimp.AssimpImporter();
                            var postProcessSteps = PostProcessPreset.TargetRealTimeQuality;
                            postProcessSteps |= PostProcessPreset.ConvertToLeftHanded;

                            // The extension with its dot is the format hint, since the importer
                            // reads from a stream.
                            string extension = currentFileSystem.GetFileEntry(file).ExtensionWithDot;

                            Scene scene = importer.ImportFileFromStream(fileStream, postProcessSteps, extension);

                            for (int i = 0; i < scene.MeshCount; i++)
                            {
                                IDisposable disposable;
                                geomss.Add(AssimpGeometryBuilder.Load(graphicsDevice, scene.Meshes[i], out disposable));
                                disposables.Add(disposable);
                            }
                            // The disposal array is rebuilt after each file from the full list, so
                            // it covers the meshes of every file read so far; e.g. two files with
                            // 2 and 3 meshes leave five entries.
                            toDispose = disposables.ToArray();
                        }
                    }
                    // The spread is filled in enumeration order: all meshes of the first file,
                    // then those of the next.
                    outputs.Value.AssignFrom(geomss);
                    sw.Stop();
                    loadTime.Value = (float)sw.Elapsed.TotalMilliseconds;
                }
                catch (Exception exe)
                {
                    // A failure in any file stops the loop before the spread is filled, so the
                    // output stays empty and only the message is written to the console.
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
