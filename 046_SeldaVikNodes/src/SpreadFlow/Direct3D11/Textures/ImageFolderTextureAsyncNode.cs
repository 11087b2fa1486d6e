/*
 * Shows one texture from a whole folder that is loaded on a background task, picking it by an
 * index input and play mode. Evaluate starts a load when Reload is pressed, or when the Path input
 * changes and no scan is running. The task swaps the new list into currentTextures under syncRoot
 * and moves the old textures to disposeTextures, and the next Evaluate disposes them on its own
 * thread. Until textures are available, the output falls back to the device's black texture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SharpDX;
using SeldaVik.API;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Graph;
using SeldaVik.Graph.Interface;
using SeldaVik.Core.IO;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11.Textures
{
    [RootPatchNode(Category = "DX11", SubCategory = "Async", Name = "ImageFolder", Author = "nodeauthor", SystemName = "flt.root.direct3d11.textures.foldertextureasync")]
    public class ImageFolderTextureAsyncNode : IRootNodeInstance, IDisposable
    {
        private IRootNodeContainer container;

        // Injector
        private readonly RenderDevice device;
        private readonly RenderContext context;
        public ImageFolderTextureAsyncNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        // Assign Properties
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            folder = container.CreateDataSink<string>("Path", "");
            mips = container.CreateParameter<bool>("Mips", true);
            reload = container.CreateParameter<bool>("Reload", false);
            reload.ValueChanged += Reload_ValueChanged;

            // We want to add some parameters and pins
            index = container.CreateDataSink<int>("Image Index", 0);
            playMode = container.CreateDataSink<PlayMode>("Play Mode");
            texture = container.CreateDataSource<IDxTexture2D>("Output");
        }

        private void Reload_ValueChanged(object sender, EventArgs e)
        {
            rescan = true;
        }

        private IDataSink<string> folder;
        private INodeParameter<bool> mips;
        private INodeParameter<bool> reload;
        private IDataSink<PlayMode> playMode;
        private IDataSink<int> index;
        private IDataSource<IDxTexture2D> texture;

        private string currentPath = "";
        private bool rescan = true;

        /// <summary>
        /// Set before a load task starts and cleared in LoadTask's finally block, even when the
        /// load throws.
        /// </summary>
        private bool isScanning = false;

        private List<DX11Texture2D> currentTextures = new List<DX11Texture2D>();
        private List<DX11Texture2D> disposeTextures = new List<DX11Texture2D>();
        /// <summary>
        /// Guards both texture lists, which are shared between the load task and Evaluate or
        /// Dispose.
        /// </summary>
        private object syncRoot = new object();
        private void LoadTask(string path)
        {
            try
            {
                // The folder is loaded outside the lock, so Evaluate keeps serving the old
                // textures while the load runs.
                var data = TextureLoader.LoadFromFolder(device, path, mips.Value);
                lock (syncRoot)
                {
                    // Old textures are queued instead of disposed here, so they are freed in
                    // Evaluate rather than on the task thread while one may still be on the
                    // output.
                    disposeTextures.AddRange(currentTextures);
                    currentTextures = data;
                }
            }
            finally
            {
                isScanning = false;
            }
        }


        public void Evaluate()
        {
            // Dispose any texture we need to
            lock (syncRoot)
            {
                // Runs first, so textures replaced by the last load are freed before the new list
                // is used.
                for (int i = 0; i < disposeTextures.Count; i++)
                {
                    disposeTextures[i].Dispose();
                }
                disposeTextures.Clear();
            }

            // Get Files and load them
            if (rescan || (currentPath != folder.Value && !isScanning))
            {
                // A Reload press starts a load even while another is running, whereas a Path
                // change waits until the running scan has finished.
                isScanning = true;
                currentPath = folder.Value;
                rescan = false;
                Task.Run(() =>
                {
                    LoadTask(currentPath);
                });
            }

            lock(syncRoot)
            {
                // Check if work is available
                if (currentTextures.Count == 0)
                {
                    // Returns early with the device's black texture, e.g. before the first load
                    // completes or when the loaded list is empty.
                    texture.Value = device.DefaultTextures.BlackTexture;
                    return;
                }

                int idx = index.Value;
                // Play modes other than the three below leave the index as given, so it must
                // already lie within the list.
                switch (playMode.Value)
                {
                    case PlayMode.Loop:
                        idx = MathUtil.Clamp(idx, 0, currentTextures.Count - 1);
                        break;
                    case PlayMode.Repeat:
                        // Repeat wraps negative indices too: with 4 textures, -1 gives ((-1 % 4) +
                        // 4) % 4 = 3.
                        idx = ((idx % currentTextures.Count) + currentTextures.Count) % currentTextures.Count;
                        break;
                    case PlayMode.PingPong:
                        idx = currentTextures.Count == 1 ? 0 : (int)Math.Round(ValueMap.MapMirror(idx, 0, currentTextures.Count - 1, 0, currentTextures.Count - 1));
                        break;
                }

                // Lookup Texture and assign
                texture.Value = currentTextures[idx];
            }
        }

        public void Dispose()
        {
            // Both the current and the pending-disposal textures are released under the lock and
            // both lists are emptied.
            lock (syncRoot)
            {
                for (int i = 0; i < currentTextures.Count; i++)
                {
                    currentTextures[i].Dispose();
                }
                currentTextures.Clear();
                for (int i = 0; i < disposeTextures.Count; i++)
                {
                    disposeTextures[i].Dispose();
                }
                disposeTextures.Clear();
            }
        }
    }
}
