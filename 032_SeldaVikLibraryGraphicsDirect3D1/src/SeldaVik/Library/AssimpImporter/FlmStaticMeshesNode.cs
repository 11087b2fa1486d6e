/*
 * Loads mesh geometry and tags from a file chosen by a File parameter and publishes them on output
 * pins. Loading runs only in the parameter change handler, which fires on a new path or a Reload
 * press. The handler frees resources from the previous load, empties the outputs in place, and has
 * FlareMeshReader.Load refill them and register new disposables. AssignContainer must run before
 * anything else, since it creates the pins and hooks the handler.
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
using System;
using System.Diagnostics;
using Zio;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.graphics.direct3d11.staticflmload",
        Name = "StaticGeometry",
        Category = "Direct3D11",
        SubCategory = "Seldavik",
        Author = "daldetro",
        Help = "")]
    public class FlmStaticMeshesNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        readonly FileSystemProvider fileSystemProvider;

        INodeParameter<string> file;
        INodeParameter<bool> reload;

        IDataSource<Spread<Geometry>> outputs;
        IDataSource<Spread<Int3>> outputTag;

        IDataSource<float> loadTime;

        Spread<IDisposable> toDispose = new Spread<IDisposable>();


        public FlmStaticMeshesNode(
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

            file = container.CreateParameter("File", "").SetStringType(StringType.File);
            // A new path and a Reload press share this handler, so a press reloads the current
            // path.
            file.ValueChanged += File_ValueChanged;
            
            reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Press);
            reload.ValueChanged += File_ValueChanged;

            // Loads clear and refill these same spread instances rather than replacing them.
            outputs.Value = new Spread<Geometry>();
            outputTag.Value = new Spread<Int3>();
        }

        private void File_ValueChanged(object sender, EventArgs e)
        {
            // Previous resources are freed before the outputs are emptied, so no stale geometry
            // remains.
            toDispose.SafeDisposeAll();
            outputs.Value.SliceCount = 0;
            outputTag.Value.SliceCount = 0;

            // When the file is missing, the outputs stay empty and Load Time is left unchanged.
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
                    // Errors are only printed; anything Load added before throwing stays in the
                    // outputs and in toDispose.
                    Console.WriteLine(ex.Message);
                }
                s.Stop();
                // This value is in milliseconds, covers the read and the parse, and is also set
                // after a failure.
                this.loadTime.Value = (float)s.Elapsed.TotalMilliseconds;
            }
        }

        /// <summary>
        /// Nothing is done here, because loading is driven entirely by the change events.
        /// </summary>
        public void Evaluate()
        {
        }

        public void Dispose()
        {
            this.toDispose.SafeDisposeAll();
        }
    }
}
