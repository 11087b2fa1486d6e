/*
 * Imports one model file as a RiggedGeometry, which holds the skinned meshes with their bone
 * weight, bone index, bind pose and lookup buffers, plus one animation controller per animation in
 * the scene. AssignContainer creates the output and the File parameter and subscribes the change
 * handler, which does all the loading; Evaluate is empty. The node owns the loaded object and
 * releases it on the next file change or on Dispose.
 */
using Assimp;
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths.Animation;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Library.Graphics.Direct3D11;
using SeldaVik.Nodes.Rigging;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;
using System.IO;
using Zio;
using IFileSystem = Zio.IFileSystem;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.assimp.staticriggedgeometry", Name = "RiggedGeometry", Category = "Assimp", SubCategory = "Static", Author = "daldetro", Help = "")]
    public class AssimpStaticRiggedGeometry : IRootNodeInstance
    {
        private Direct3D11GraphicsDevice graphicsDevice;
        private readonly FileSystemProvider fileSystemProvider;
        private INodeParameter<string> file;
        private IDataSource<RiggedGeometry> output;
        /// <summary>
        /// Holds the same object as the output, so whatever the output shows is what gets released.
        /// </summary>
        private IDisposable toDispose;
        public AssimpStaticRiggedGeometry(Direct3D11GraphicsDevice graphicsDevice, FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            output = container.CreateDataSource<RiggedGeometry>(new PropertyMetadata("Output"));
            file = container.CreateParameter("File", "").SetStringType(StringType.File);
            file.ValueChanged += File_ValueChanged;
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            // The previous geometry is released before loading, so a failed load leaves the output
            // empty.
            Utilities.SafeDispose(ref toDispose);
            // Clearing the output right after the release means it never exposes an already
            // disposed object; a missing file therefore yields null.
            output.Value = null;
            IFileSystem currentFileSystem = fileSystemProvider.GetFileSystem(FileSystemType.Physical);
            UPath path = currentFileSystem.ConvertPathFromInternal(file.Value);
            if (currentFileSystem.FileExists(path))
            {
                try
                {
                    using (Stream fileStream = currentFileSystem.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        var importer = new Assimp.AssimpImporter();
                        // These flags are passed to the importer and applied to the loaded scene.
                        var postProcessSteps = PostProcessPreset.TargetRealTimeQuality;
                        postProcessSteps |= PostProcessPreset.ConvertToLeftHanded;
                        // The extension with its dot serves as the format hint, since the importer
                        // reads from a stream rather than a named file.
                        string extension = currentFileSystem.GetFileEntry(path).ExtensionWithDot;

                        Scene scene = importer.ImportFileFromStream(fileStream, postProcessSteps, extension);

                        output.Value = new RiggedGeometry(graphicsDevice, scene);
                        // The object is recorded for disposal only after its constructor returns;
                        // if construction throws, nothing is assigned and the output stays null.
                        toDispose = output.Value;
                    }
                }
                catch (Exception exe)
                {
                    // Load errors are only written to the console; the output stays empty.
                    Console.WriteLine(exe.Message);
                }
            }
        }

        public void Evaluate()
        {
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref toDispose);
        }
    }
}
