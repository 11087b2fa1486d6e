/*
 * Shows one image from a folder at a time, chosen by a frame index, and loads it synchronously on
 * the evaluation thread. Changes to the folder, extension or reload parameters only set rescan.
 * Evaluate then lists the folder's top-level files with that extension. On a rescan or an index
 * change, it maps the index into the file list according to the play mode, disposes the previous
 * texture and loads the selected file. Image Count is written back every frame from the file list.
 */
using System;
using System.IO;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.Collections;
using SeldaVik.Core.Maths;
using SeldaVik.Graph.Interface;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Timeliner;
using SeldaVik.Runtime.Graph;
using SharpDX;
using SeldaVik.API;
using SharpDX.DXGI;
using System.Windows.Forms;
using System.Drawing;

namespace SeldaVik.Nodes.SpreadFlow.Direct3D11.Textures
{
    [RootPatchNode(Category = "DX11", SubCategory = "2d", Name = "ImageFolder", Author = "nodeauthor", SystemName = "flt.root.direct3d11.textures.foldertexture")]
    public class FolderTextureNode : IRootNodeInstance, IDisposable
    {
        private IRootNodeContainer container;

        // Injector
        private readonly RenderDevice device;
        private readonly RenderContext context;
        public FolderTextureNode(RenderDevice device, RenderContext context)
        {
            this.device = device;
            this.context = context;
        }

        // Assign Properties
        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            folder = container.CreateParameter<string>("Path", "").SetStringType(StringType.Folder);
            folder.ValueChanged += Folder_ValueChanged;
            ext = container.CreateParameter<string>("Extension", "dds");
            ext.ValueChanged += Folder_ValueChanged;
            
            
            playMode = container.CreateParameter<PlayMode>("Play Mode", PlayMode.Once);
            mips = container.CreateParameter<bool>("Mips", true);
            index = container.CreateParameter<int>("Frame Index", 0);
            reload = container.CreateParameter<bool>("Reload", false);
            reload.ValueChanged += Reload_ValueChanged;

            // We want to add some parameters and pins
            
            texture = container.CreateDataSource<IDxTexture2D>("Output");

            imageCount = container.CreateParameter<int>("Image Count", 0);

            // The list starts empty, so no texture is shown until a scan finds files.
            currentFolderContent.SliceCount = 0;
        }

        private void Reload_ValueChanged(object sender, EventArgs e)
        {
            rescan = true;
        }

        private void Folder_ValueChanged(object sender, EventArgs e)
        {
            rescan = true;
        }

        private INodeParameter<string> folder;
        private INodeParameter<string> ext;
        private INodeParameter<bool> mips;
        private INodeParameter<PlayMode> playMode;
        private INodeParameter<int> index;
        private INodeParameter<bool> reload;
        private IDataSource<IDxTexture2D> texture;

        private INodeParameter<int> imageCount;

        private Spread<string> currentFolderContent = new Spread<string>();
        /// <summary>
        /// True at construction, so the first Evaluate scans the folder.
        /// </summary>
        private bool rescan = true;

        /// <summary>
        /// Index used by the last load; a differing Frame Index triggers a reload even without a
        /// rescan.
        /// </summary>
        private int lastIndex = 0;
        public void Evaluate()
        {
            bool updateTexture = false;

            // Get Files and load them
            if (rescan)
            {
                try
                {
                    // A missing folder keeps the previous file list; only an exception during the
                    // scan clears it.
                    if(Directory.Exists(folder.Value))
                    {
                        // For example, an Extension of "dds" gives the pattern "*.dds".
                        var files = Directory.GetFiles(folder.Value, "*." + ext.Value, SearchOption.TopDirectoryOnly);
                        currentFolderContent.AssignFrom(files);
                    }
                }
                catch
                {
                    currentFolderContent.SliceCount = 0;
                }
                rescan = false;
                updateTexture = true;
            }

            if (index.Value != lastIndex)
            {
                updateTexture = true;
            }

            if (updateTexture)
            {
                // With no files, nothing is loaded and the previous texture stays on the output.
                if (currentFolderContent.SliceCount > 0)
                {
                    int idx = index.Value;
                    // Play modes other than the three below leave the index as given, so it must
                    // already lie within the file list.
                    switch (playMode.Value)
                    {
                        case PlayMode.Loop:
                            // Loop clamps, so with 5 files an index of 7 selects file 4 and -2
                            // selects file 0.
                            idx = MathUtil.Clamp(idx, 0, currentFolderContent.SliceCount - 1);
                            break;
                        case PlayMode.Repeat:
                            // Repeat wraps, so with 5 files an index of 7 selects file 2.
                            idx = ((idx % currentFolderContent.SliceCount) + currentFolderContent.SliceCount) % currentFolderContent.SliceCount;
                            break;
                        case PlayMode.PingPong:
                            // PingPong mirrors the index across 0..count-1 through MapMirror and
                            // rounds it; a single file is handled separately as index 0, where
                            // that range has zero width.
                            idx = currentFolderContent.SliceCount == 1 ? 0 : (int)Math.Round(ValueMap.MapMirror(idx, 0, currentFolderContent.SliceCount - 1, 0, currentFolderContent.SliceCount - 1));
                            break;
                    }

                    string path = currentFolderContent[idx];

                    // Clear last texture
                    if (texture.Value != null)
                    {
                        // The old texture is released before loading, so a failed load below
                        // leaves the output null.
                        texture.Value.Dispose();
                        texture.Value = null;
                    }
                    DX11Texture2D data = null;
                    try
                    {
                        data = FeralTic.DX11.Resources.TextureLoader.LoadFromFile(device, path, mips.Value);
                        texture.Value = data;

                    }
                    catch (Exception)
                    {
                        
                    }
                }

                // Recorded even when there are no files, so an unchanged index does not retry
                // every frame.
                lastIndex = index.Value;
            }

            imageCount.Value = currentFolderContent.SliceCount;
        }

        public void Dispose()
        {
            if (texture.Value != null)
                texture.Value.Dispose();
        }
    }
}
