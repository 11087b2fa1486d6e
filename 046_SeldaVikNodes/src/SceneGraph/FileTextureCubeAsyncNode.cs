/*
 * Four root-patch nodes that publish a DirectX 11 texture on a Texture output pin: a cube map and
 * a 2D texture loaded from a file path parameter, a texture opened from a shared handle typed as a
 * number, and a texture array loaded from a path input. When the path changes, each file loader
 * starts a background Task that stores the new texture in currentTexture. The task then queues the
 * replaced texture for disposal through RegisterEndFrameAction. Evaluate copies currentTexture to
 * the pin each frame. Dispose waits for a load still running before it releases the current
 * texture.
 */
using System;
using System.IO;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core;
using SeldaVik.Core.IO;
using SeldaVik.Graph.Interface;
using System.Threading.Tasks;
using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Graph;
using SharpDX.DXGI;

namespace SeldaVik.Nodes.SceneGraph
{
    /// <summary>
    /// Loads a cube texture from the Path parameter on a background task whenever that parameter
    /// changes.
    /// </summary>
    [RootPatchNode(Category = "Direct3D11", SubCategory = "Async", Name = "TextureCube", ShowInList = true, SystemName = "flt.root.dx11.filetexturecubeasync")]
    public class FileTextureCubeAsyncNode : IRootNodeInstance
    {
        private readonly RenderDevice device;
        private readonly IFileSystem fileSystem;

        private IRootNodeContainer container;
        private INodeParameter<string> file;
        private INodeParameter<bool> mips;
        private IDataSource<IDxTexture2D> texturePin;

        /// <summary>
        /// Holds the resolved path of the last load that was started, and is compared with the
        /// incoming value to skip repeats.
        /// </summary>
        private string path = "";

        public FileTextureCubeAsyncNode(RenderDevice device, IFileSystem fileSystem)
        {
            this.device = device;
            this.fileSystem = fileSystem;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            file = this.container.CreateParameter<string>("Path", "").SetStringType(StringType.File);
            file.ValueChanged += file_ValueChanged;

            mips = this.container.CreateParameter<bool>("Build Mip Chain", true);

            texturePin = container.CreateDataSource<IDxTexture2D>("Texture");
        }

        /// <summary>
        /// Written by the load task and read by Evaluate; a reference assignment is atomic in .NET,
        /// so Evaluate sees either the old or the new texture.
        /// </summary>
        private DX11TextureCube currentTexture;
        private Task loadTask;

        public void Evaluate()
        {
            texturePin.Value = currentTexture;
        }

        private void file_ValueChanged(object sender, EventArgs e)
        {
            // Same File, do nothing
            if (file.Value == path)
                return;

            // Only names the file system reports as existing start a load; any other value leaves
            // the current texture in place.
            if (fileSystem.Exists(file.Value))
            {
                path = Path.Combine(fileSystem.RootPath, file.Value);
                // Captured before the task starts, so the closure disposes the texture that was
                // current when this change arrived.
                DX11TextureCube oldTexture = currentTexture;
                loadTask = Task.Run(() =>
                {
                    // Any load failure is swallowed, which leaves currentTexture and the pin on
                    // the previous texture.
                    try
                    {
                        DX11TextureCube data = TextureLoader.LoadCubeTextureFromFile(device, path, mips.Value);
                        currentTexture = data;
                        // The replaced texture is released at the end of a frame rather than from
                        // the background thread while a frame may still be using it.
                        this.container.Context.RegisterEndFrameAction(() =>
                        {
                            if (oldTexture != null)
                                oldTexture.Dispose();
                        });
                    }
                    catch
                    {

                    }
                    // Cleared after success or failure, so Dispose only waits on a load that is
                    // still running.
                    loadTask = null;
                });
            }
        }

        public void Dispose()
        {
            // Waiting first means a load in progress has stored its texture in currentTexture
            // before that texture is disposed below.
            if (loadTask != null)
                Task.WaitAll(loadTask);
            
            if (currentTexture != null)
                currentTexture.Dispose();
        }
    }


    /// <summary>
    /// Uses the same background loading scheme for 2D textures, but loads synchronously from memory
    /// when the application runs embedded.
    /// </summary>
    [RootPatchNode(Category = "Texture", SubCategory = "Async", Name = "File", ShowInList = true, SystemName = "flt.root.dx11.filetextureasync")]
    [Content("Texture", ContentAttributeType.Texture)]
    public class FileTextureAsyncNode : IRootNodeInstance
    {
        private readonly RenderDevice device;
        private readonly IFileSystem fileSystem;

        private IRootNodeContainer container;
        private INodeParameter<string> file;
        private INodeParameter<bool> mips;
        private IDataSource<IDxTexture2D> texturePin;

        private string path = "";

        public FileTextureAsyncNode(RenderDevice device, IFileSystem fileSystem)
        {
            this.device = device;
            this.fileSystem = fileSystem;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            file = this.container.CreateParameter<string>("Path", "").SetStringType(StringType.File);
            file.ValueChanged += file_ValueChanged;

            mips = this.container.CreateParameter<bool>("Build Mip Chain", true);

            texturePin = container.CreateDataSource<IDxTexture2D>("Texture");
        }

        private IDxTexture2D currentTexture;
        private Task loadTask;

        /// <summary>
        /// Returns what Evaluate last placed on the pin, which can lag one frame behind
        /// currentTexture.
        /// </summary>
        public IDxTexture2D Texture
        {
            get
            {
                return texturePin.Value;
            }
        }

        public void Evaluate()
        {
            texturePin.Value = currentTexture;
        }

        private void file_ValueChanged(object sender, EventArgs e)
        {
            // Same File, do nothing
            if (file.Value == path)
                return;

            if (fileSystem.Exists(file.Value))
            {
                // In Embedded mode the bytes come from fileSystem.LoadBytes, and the texture is
                // created on the calling thread without a task.
                if (container.Context.AppMode == AppMode.Embedded)
                {
                    // In Export
                    var data = fileSystem.LoadBytes(file.Value);
                    unsafe
                    {
                        // Pinning the array gives the loader a stable pointer for the duration of
                        // the call; an empty file makes data[0] throw IndexOutOfRangeException.
                        fixed(byte *p = &data[0])
                        {
                            currentTexture = TextureLoader.LoadFromMemory(device, new IntPtr(p), data.Length, true);
                        }
                    }
                    // On this path, path stores the name as given, without combining it with
                    // RootPath.
                    path = file.Value;
                }
                else
                {
                    path = Path.Combine(fileSystem.RootPath, file.Value);
                    IDxTexture2D oldTexture = currentTexture;
                    loadTask = Task.Run(() =>
                    {
                        try
                        {
                            DX11Texture2D data = TextureLoader.LoadFromFile(device, path, mips.Value);
                            currentTexture = data;
                            this.container.Context.RegisterEndFrameAction(() =>
                            {
                                if (oldTexture != null)
                                    oldTexture.Dispose();
                            });
                        }
                        catch
                        {

                        }
                        loadTask = null;
                    });
                }
            }
        }

        public void Dispose()
        {
            if(loadTask != null)
                Task.WaitAll(loadTask);

            if (currentTexture != null)
                currentTexture.Dispose();
        }
    }

    /// <summary>
    /// Opens a texture from a shared handle that is entered as a decimal number string.
    /// </summary>
    [RootPatchNode(Category = "Texture", Name = "Shared", ShowInList = true, SystemName = "flt.root.dx11.fromshared")]
    public class SharedTextureNode : IRootNodeInstance
    {
        private readonly RenderDevice device;

        private IRootNodeContainer container;
        private INodeParameter<string> handle;
        private IDataSource<IDxTexture2D> texturePin;

        public SharedTextureNode(RenderDevice device)
        {
            this.device = device;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;
            handle = container.CreateParameter<string>("Handle", "").SetStringType(StringType.String);
            handle.ValueChanged += handle_ValueChanged;

            texturePin = container.CreateDataSource<IDxTexture2D>("Texture");
        }

        private void handle_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The previous texture is disposed and cleared before parsing, so an unparsable
                // handle leaves the pin null rather than on the old texture.
                if (texturePin.Value != null)
                {
                    texturePin.Value.Dispose();
                    texturePin.Value = null;
                }

                // long.Parse accepts only a decimal integer, e.g. "1234" gives IntPtr 1234; an
                // empty string throws, and the catch below absorbs it.
                long intHandle = long.Parse(handle.Value);
                texturePin.Value = DX11Texture2D.FromSharedHandle(device, new IntPtr(intHandle), Format.Unknown);
            }
            catch(Exception)
            {

            }
        }


        /// <summary>
        /// Nothing to do per frame; the pin is set only by the handle handler.
        /// </summary>
        public void Evaluate()
        {
            
        }

        public void Dispose()
        {
            
        }
    }



    /// <summary>
    /// Loads a texture array from a path that arrives on a data sink, so changes are detected by
    /// polling in Evaluate instead of through an event.
    /// </summary>
    [RootPatchNode(Category = "TextureArray", SubCategory = "Async", Name = "File", ShowInList = true, SystemName = "flt.root.dx11.filetexturearrayasync")]
    public class FileTextureArrayAsyncNode : IRootNodeInstance
    {
        private readonly RenderDevice device;
        private readonly IFileSystem fileSystem;

        private IRootNodeContainer container;
        private IDataSink<string> file;
        private INodeParameter<bool> mips;
        private IDataSource<IDxTexture2D> texturePin;

        private string path = "";

        public FileTextureArrayAsyncNode(RenderDevice device, IFileSystem fileSystem)
        {
            this.device = device;
            this.fileSystem = fileSystem;
        }

        public void AssignContainer(IRootNodeContainer container)
        {
            this.container = container;

            file = this.container.CreateDataSink<string>("Path", "");
            mips = this.container.CreateParameter<bool>("Build Mip Chain", true);
            texturePin = container.CreateDataSource<IDxTexture2D>("Texture");
        }

        private IDxTexture2D currentTexture;
        private Task loadTask;

        public void Evaluate()
        {
            // path holds the input name of the last started load, so this runs only when the input
            // changes.
            if (path != file.Value)
            {
                file_ValueChanged(this, EventArgs.Empty);
            }
            texturePin.Value = currentTexture;
        }

        private void file_ValueChanged(object sender, EventArgs e)
        {
            // Same File, do nothing
            if (file.Value == path)
                return;

            // If the input names a missing file, path is not updated, so Evaluate calls this again
            // every frame until the file exists or the input changes.
            if (fileSystem.Exists(file.Value))
            {
                // path takes the raw input before the task starts, which is the value Evaluate
                // compares against on the next frame.
                path = file.Value;
                // fullPath is a local, so this task loads the path from this change even if
                // another change follows.
                string fullPath = Path.Combine(fileSystem.RootPath, file.Value);
                IDxTexture2D oldTexture = currentTexture;
                loadTask = Task.Run(() =>
                {
                    try
                    {
                        DX11TextureArray2D data = TextureLoader.LoadTextureArrayFromFile(device, fullPath, mips.Value);
                        currentTexture = data;
                        this.container.Context.RegisterEndFrameAction(() =>
                        {
                            if (oldTexture != null)
                                oldTexture.Dispose();
                        });
                    }
                    catch
                    {

                    }
                    loadTask = null;
                });
            }
        }

        public void Dispose()
        {
            if (loadTask != null)
                Task.WaitAll(loadTask);

            if (currentTexture != null)
                currentTexture.Dispose();
        }
    }
}
