/*
 * Loads every texture from a folder and serves one of them, chosen by Index, as a keyed shader
 * resource. A Path change sets invalidate. The next Update then disposes the current textures and
 * loads the folder again. In embedded mode the path names a JSON list of file names, and each file
 * is read from "assets."-prefixed entries and decoded from memory. Otherwise each file in the
 * directory is queued on the scene's resource loader. Those textures appear in the list only as
 * the queued tasks run.
 */
using SeldaVik.Runtime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Newtonsoft.Json;


using SeldaVik.DX11.Interfaces;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic.DX11;
using FeralTic.DX11.Resources;


using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Renderer;

using SeldaVik.Core.IO;



namespace SeldaVik.Nodes.SceneGraph
{
    [SceneGraphNode(Name = "FolderTexture", SystemName = "flt.dx11.sg.res.foldertexture", Category = "Resources")]
    public class FolderTexture :  ISceneGraphNodeInstance, IResourceKeyObject
    {
        INodeParameter<string> folder;
        INodeParameter<int> index;
        INodeParameter<string> name;

        //IO

        IFileSystem fs;

        //Internal

        bool invalidate = true;
        /// <summary>
        /// Owned by this node; Dispose empties the list. While asynchronous loads are pending, the
        /// list may hold fewer textures than the folder has.
        /// </summary>
        List<DX11Texture2D> textures = new List<DX11Texture2D>();
        ISceneGraphNodeContainer container;
        IResourceLoader resourceloader;

        public FolderTexture(IFileSystem fs)
        {
            this.fs = fs;
        }

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.BindInterface<IResourceKeyObject>(this);

            resourceloader = container.SceneManager.ResourceLoader;

            this.folder = this.container.CreateParameter<string>("Path", "")
                .SetStringType(StringType.Folder);
            // Only Path triggers a reload; Index and Key are read live and never reload textures.
            this.folder.ValueChanged += new EventHandler(file_ValueChanged);

            this.index = this.container.CreateParameter<int>("Index", 0);

            this.name = this.container.CreateParameter<string>("Key", "texture");

        }

        public void Dispose()
        {
            foreach (var it in textures)
            {
                it.Dispose();
            }
            textures.Clear();
        }

        #endregion

        void file_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }


        #region IResourceObject Members

        public IDxShaderResource Resource
        {
            get {
                if (textures.Count == 0)
                    return null;

                // Index wraps in both directions. For example, with 3 textures an Index of -5
                // becomes 5, and 5 % 3 = 2.
                int ind = Math.Abs(index.Value);

                return textures[ind % textures.Count];
            }
        }

        public unsafe void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (invalidate)
            {
                // Disposes and clears the previous textures first, so a reload never mixes old and
                // new folder contents.
                this.Dispose(); //clear all resources


                try
                {
                    if (container.Context.AppMode == AppMode.Embedded)
                    {
                        // folder.Value is expected to hold a JSON string array of file names. Each
                        // name is prefixed with "assets." before it is loaded.
                        var listText = fs.LoadText(folder.Value);
                        var files = JsonConvert.DeserializeObject<String[]>(listText);
                        foreach (var item in files)
                        {
                            var file = fs.LoadBytes("assets." + item);
                            // The byte array is pinned so its address stays fixed while the loader
                            // reads from it. An empty file makes &file[0] throw, which the catch
                            // below swallows, and the files after it are skipped.
                            fixed (byte* pFile = &file[0])
                            {
                                var texture = TextureLoader.LoadFromMemory(
                                    container.RenderDevice,
                                    new IntPtr(pFile),
                                    file.Length,
                                    true);

                                textures.Add(texture);

                            }
                        }
                    }
                    else
                    {
                        ///Goes to async load
                        var files = Directory.GetFiles(folder.Value);
                        for (int i = 0; i < files.Length; i++)
                        {
                            // A for loop variable is shared by every lambda that captures it, so
                            // each task gets its own copy of the index.
                            int idx = i;
                            resourceloader.AddLoadTask((device) =>
                            {
                                textures.Add(TextureLoader.LoadFromFile((DxDevice)device, files[idx], true));
                            });
                        }                        
                    }

                }
                catch
                {
                    //Problems loading folder files
                }
                // Cleared even after a swallowed exception, so a failed load is not retried until
                // Path changes again.
                invalidate = false;
            }
        }

        #endregion

        #region IResourceKeyObject Members

        public string ResourceKey
        {
            get { return name.Value; }
        }

        #endregion
    }
}
