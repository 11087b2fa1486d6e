/*
 * Loads every file in a chosen folder as its own set of mesh geometry and tags. On each Evaluate
 * it publishes the set chosen by the Index input. A change of folder or a Reload press runs the
 * loader, which frees all resources from the previous load, rebuilds the two parallel lists and
 * times the whole folder. The lists stay the same length, because a file's spreads are added to
 * both only after it loads without throwing. Evaluate publishes the stored spread instances
 * directly rather than copying them.
 */
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.IO;
using SeldaVik.Core.Maths;
using SeldaVik.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Graphics.Direct3D11;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zio;

namespace SeldaVik.Library.AssimpImporter
{
    [RootPatchNode(SystemName = "flt.library.graphics.direct3d11.staticflmsequence",
        Name = "SequenceGeometry",
        Category = "Direct3D11",
        SubCategory = "Seldavik",
        Author = "daldetro",
        Help = "")]
    public class FlmStaticMeshesSequenceNode : IRootNodeInstance, IDisposable
    {
        private Direct3D11GraphicsDevice graphicsDevice;

        readonly FileSystemProvider fileSystemProvider;

        INodeParameter<string> folder;
        INodeParameter<bool> reload;
        IDataSink<int> index;
        IDataSource<Spread<Geometry>> outputs;
        IDataSource<Spread<Int3>> outputTag;

        IDataSource<float> loadTime;
        /// <summary>
        /// Entry i of this list and entry i of tags hold the results of the i-th file that loaded
        /// successfully, in enumeration order.
        /// </summary>
        List<Spread<Geometry>> geometries = new List<Spread<Geometry>>();
        List<Spread<Int3>> tags = new List<Spread<Int3>>();

        /// <summary>
        /// One list serves all files, so every file's resources are released together on reload or
        /// Dispose.
        /// </summary>
        Spread<IDisposable> toDispose = new Spread<IDisposable>();


        public FlmStaticMeshesSequenceNode(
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

            folder = container.CreateParameter("Folder", "").SetStringType(StringType.Folder);
            folder.ValueChanged += File_ValueChanged;
            
            reload = container.CreateParameter("Reload", false).SetBoolBehaviour(BoolBehaviour.Press);
            reload.ValueChanged += File_ValueChanged;

           
            index = container.CreateDataSink<int>(new PropertyMetadata("Index", 0));
        }

        private void File_ValueChanged(object sender, EventArgs args)
        {
            toDispose.SafeDisposeAll();
            geometries.Clear();
            tags.Clear();
            
            var fs = fileSystemProvider.ProjectOrRootFileSystem(folder.Value, out var path);
            if (fs.DirectoryExists(path))
            {

                var s = Stopwatch.StartNew();
                foreach (var file in fs.EnumerateFiles(path))
                {
                    // Each file gets fresh spreads, so its results stay separate from the other
                    // files.
                    var oe = new Spread<Geometry>();
                    var ui = new Spread<Int3>();
                    try
                    {
                        var content = fs.ReadAllBytes(file);


                        FlareMeshReader.Load(this.graphicsDevice, content, oe, ui, toDispose);

                        geometries.Add(oe);
                        tags.Add(ui);
                    }
                    catch (Exception ex)
                    {
                        // A failing file is printed and skipped, which shifts later files down by
                        // one index. Resources Load registered before throwing remain in toDispose
                        // until the next load.
                        Console.WriteLine(ex.Message);
                    }
                }
                s.Stop();
                // The measured time covers the whole folder, not a single file.
                this.loadTime.Value = (float)s.Elapsed.TotalMilliseconds;
            }
        }

        public void Evaluate()
        {
            if (geometries.Count > 0)
            {
                // The raw Index is mapped onto the number of loaded files by
                // MathUtils.InfiniteModIndexer, and the result indexes both lists.
                var i = MathUtils.InfiniteModIndexer(index.Value, geometries.Count);

                this.outputs.Value = this.geometries[i];
                this.outputTag.Value = this.tags[i];
            }
            else
            {
                // When nothing has loaded, new empty spreads are published on every call.
                this.outputs.Value = new Spread<Geometry>();
                this.outputTag.Value = new Spread<Int3>();

            }
        }

        public void Dispose()
        {
            this.toDispose.SafeDisposeAll();
        }
    }
}
