/*
 * Loads mesh geometry and tags from a file whose path arrives on an input pin and publishes them
 * on output pins. Evaluate compares the incoming path with the last one acted on and reloads when
 * it differs. Pressing Reload reloads the same path. Each load frees the previous resources,
 * empties the output spreads in place and lets FlareMeshReader.Load refill them while registering
 * new disposables. AssignContainer must run first, because it creates every pin the other methods
 * use.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using System.Diagnostics;
using Zio;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.graphics.direct3d11.flmfile",
        Name = "FileGeometry",
        Category = "Direct3D11",
        SubCategory = "Seldavik",
        Author = "daldetro",
        Help = "")]
    public class FlmMeshesNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        readonly FileSystemProvider fileSystemProvider;

        /// <summary>
        /// This field starts empty, so an empty incoming path triggers no load.
        /// </summary>
        string current = "";

        IDataSink<string> file;
        INodeParameter<bool> reload;

        IDataSource<Spread<Geometry>> outputs;
        IDataSource<Spread<Int3>> outputTag;

        IDataSource<float> loadTime;

        /// <summary>
        /// Resources that Load registers here are released together on the next load or on Dispose.
        /// </summary>
        Spread<IDisposable> toDispose = new Spread<IDisposable>();


        public FlmMeshesNode(
            Direct3D11GraphicsDevice graphicsDevice,
            FileSystemProvider fileSystemProvider)
        {
            this.graphicsDevice = graphicsDevice;            
            this.fileSystemProvider = fileSystemProvider;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            outputs = container.CreateDataSource<Spread<Geometry>>(new PropertyMetadata("Output", 0));
            outputTag = container.CreateDataSource<Spread<Int3>>(new PropertyMetadata("Output Tag", 0));
            loadTime = container.CreateDataSource<float>(new PropertyMetadata("Load Time", 0));

            file = container.CreateDataSink<string>(new PropertyMetadata("File", 0));

            reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Press);
            reload.ValueChanged += File_ValueChanged;

            // These spreads are created once, and each load clears and refills these same
            // instances.
            outputs.Value = new Spread<Geometry>();
            outputTag.Value = new Spread<Int3>();


        }

        private void File_ValueChanged(object sender, EventArgs args)
        {
            // Old resources are released before the outputs are emptied, so nothing from the
            // previous file is left behind.
            toDispose.SafeDisposeAll();
            outputs.Value.SliceCount = 0;
            outputTag.Value.SliceCount = 0;

            // When the resolved file does not exist, the outputs stay empty and Load Time keeps
            // its previous value.
            var fs = fileSystemProvider.ProjectOrRootFileSystem(file.Value, out var path);
            if (fs.FileExists(path))
            {
                var s = Stopwatch.StartNew();
                try
                {
                    var content = fs.ReadAllBytes(path);

                    FlareMeshReader.Load(this.graphicsDevice, content, outputs.Value, outputTag.Value, toDispose);
                }
                catch (Exception ex)
                {
                    // A failure is only printed; the outputs keep whatever Load added before
                    // throwing.
                    Console.WriteLine(ex.Message);
                }
                s.Stop();
                // The time covers both reading and parsing, in milliseconds, and it is set even
                // after a failure.
                this.loadTime.Value = (float)s.Elapsed.TotalMilliseconds;
            }
        }

        public void Evaluate()
        {
            if (this.current != this.file.Value)
            {
                this.current = this.file.Value;

                File_ValueChanged(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            this.toDispose.SafeDisposeAll();
        }
    }
}
