/*
 * Scene graph nodes that load GPU textures from files named by a path parameter. FileResourceBase
 * owns the Path and Key parameters and raises a flag when the path changes. On the next Update it
 * releases the old resource, asks the subclass's LoadResource for a new one and exposes it under
 * the key through IResourceKeyObject. The 2D, cube and 1D subclasses each queue a load task on the
 * scene's resource loader; that task reads the file's bytes through the file system and hands them
 * to TextureLoader. FileSdfTexture follows the same pattern for a 3D distance volume, but loads it
 * directly on the container's render device.
 */
using System;
using System.IO;

using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.Core.IO;
using SeldaVik.Core.DX11.Renderer;
using SeldaVik.Core.DX11.Resources;

using SeldaVik.API;
using SeldaVik.Runtime;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;






namespace SeldaVik.Nodes.DX11
{
    /// <summary>
    /// Generic base for the file-backed texture nodes; TResource must be a class implementing
    /// IDxShaderResource so it can be returned from Resource and released in Dispose.
    /// </summary>
    public abstract class FileResourceBase<TResource>:ISceneGraphNodeInstance, IResourceKeyObject where TResource:class,IDxShaderResource
    {

        INodeParameter<string> file;
        INodeParameter<string> name;

        readonly IFileSystem fileSystem;

        ISceneGraphNodeContainer container;
        IResourceLoader resourceloader;
        TResource resource;

        /// <summary>
        /// Turns a path into a resource. Any exception it throws is caught in Update and leaves
        /// Resource null.
        /// </summary>
        protected abstract TResource LoadResource(IResourceLoader loader, string path);
        protected IFileSystem FileSystem
        {
            get { return fileSystem; }
        }
        
        /// <summary>
        /// Starts true so the first Update loads whatever Path holds, and each Path change sets it
        /// again.
        /// </summary>
        private bool invalidate = true;


        public FileResourceBase(IFileSystem fs)
        {
            this.fileSystem = fs;
        }

        /// <summary>
        /// Must run before Update, because it creates the Path and Key parameters and fetches the
        /// resource loader that Update passes to LoadResource.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IResourceKeyObject>(this);
            file = this.container.CreateParameter<string>("Path", "").SetStringType(StringType.File);
            file.ValueChanged += new EventHandler(file_ValueChanged);
            name = this.container.CreateParameter<string>("Key", "texture");
            resourceloader = this.container.SceneManager.ResourceLoader;
        }

        void file_ValueChanged(object sender, EventArgs e)
        {
            invalidate = true;
        }

        /// <summary>
        /// Loads the file again once its path has changed, releasing the previous resource; as with
        /// FileSdfTexture, a path that fails to load leaves no resource until the path changes.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (invalidate)
            {
                // Releasing first means the previous resource is gone even when the new load
                // throws.
                Dispose();
                try
                {
                    resource = LoadResource(resourceloader, file.Value);
                }
                catch
                {
                    resource = null;
                }
                invalidate = false;
            }
        }

        /// <summary>
        /// Update also calls this before each reload. Only resources that implement IDisposable are
        /// released, but the field is cleared in every case.
        /// </summary>
        public void Dispose()
        {
            var disposable = resource as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            resource = null;
        }



        #region IDxShaderResource Members

        public IDxShaderResource Resource
        {
            get { return resource; }
        }

        /// <summary>
        /// Comes from the Key parameter (default "texture"), so consumers look this resource up by
        /// that string.
        /// </summary>
        public string ResourceKey
        {
            get { return name.Value; }
        }
        #endregion
    }


    [SceneGraphNode(Name="FileTexture", Category="Resources", SystemName="flt.dx11.sg.res.filetexture")]
    public class FileTexture : FileResourceBase<DX11Texture2D>
    {


        public FileTexture(IFileSystem fs)
            : base(fs)
        { }




        protected override DX11Texture2D LoadResource(IResourceLoader loader, string path)
        {
            DX11Texture2D texture = null;
            // The task closes over the local texture, so Load's result reaches the return below
            // only through that variable.
            loader.AddLoadTask((device) => texture = Load(device,path));
            return texture;
        }

        private unsafe DX11Texture2D Load(RenderDevice device, string path)
        {
            byte[] data = FileSystem.LoadBytes(path);
            // Pinning gives TextureLoader a stable pointer to the bytes for the length of the
            // call. An empty file makes &data[0] throw IndexOutOfRangeException.
            fixed (byte* pdata = &data[0])
            {
                return TextureLoader.LoadFromMemory(device, (IntPtr)pdata, data.Length);
            }
        }
    }

    [SceneGraphNode(Name="CubeTexture", Category="Resources", SystemName="flt.dx11.sg.res.cubetexture")]
    public class FileCubeTexture : FileResourceBase<DX11TextureCube>
    {


        public FileCubeTexture(IFileSystem fs)
            : base(fs)
        { }




        protected override DX11TextureCube LoadResource(IResourceLoader loader, string path)
        {
            DX11TextureCube texture = null;
            loader.AddLoadTask((device) => texture = Load(device, path));
            return texture;
        }

        private unsafe DX11TextureCube Load(RenderDevice device, string path)
        {
            byte[] data = FileSystem.LoadBytes(path);
            // Same pinned-buffer load as FileTexture, but the bytes are decoded as a cube texture.
            fixed (byte* pdata = &data[0])
            {
                return TextureLoader.LoadCubeTextureFromMemory(device, (IntPtr)pdata, data.Length);
            }
        }
    }

    [SceneGraphNode(Name="Texture1D", Category="Resources", SystemName="flt.dx11.sg.res.texture1d")]
    public class FileTexture1D : FileResourceBase<IDxTexture1D>
    {

        public FileTexture1D(IFileSystem fs)
            : base(fs)
        { }


        protected override IDxTexture1D LoadResource(IResourceLoader loader, string path)
        {
            IDxTexture1D texture = null;
            loader.AddLoadTask((device) => texture = Load(device, path));
            return texture;
        }

        private unsafe IDxTexture1D Load(RenderDevice device, string path)
        {
            byte[] data = FileSystem.LoadBytes(path);
            // Same pinned-buffer load as FileTexture, but the bytes are decoded as a 1D texture.
            fixed (byte* pdata = &data[0])
            {
                return TextureLoader.LoadTexture1DFromMemory(device, (IntPtr)pdata, data.Length);
            }
        }


    }
}

namespace SeldaVik.Nodes.SceneGraph
{
    /// <summary>
    /// Keeps one 3D distance texture loaded from the Distance File parameter and reloads it on the
    /// first Update after that path changes.
    /// </summary>
    [SceneGraphNode(Name = "FileSdf",Category ="Resources", SystemName ="flt.dx11.sg.res.sdffile")]
    public class FileSdfTexture : ISceneGraphNodeInstance,ISdfResource
    {
        INodeParameter<string> distancefile;

        private bool invalidatedistance = true;

        ISceneGraphNodeContainer container;
        DX11Texture3D distancetexture;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<ISdfResource>(this);
            distancefile = this.container.CreateParameter<string>("Distance File", "").SetStringType(StringType.File);
            distancefile.ValueChanged += new EventHandler(dfile_ValueChanged);
        }

        public void Dispose()
        {
            if (distancetexture != null)
                distancetexture.Dispose();
        }


        void dfile_ValueChanged(object sender, EventArgs e)
        {
            invalidatedistance = true;
        }

        void nfile_ValueChanged(object sender, EventArgs e)
        {
            
        }


        public void Update(IRenderObject parent, SeldaVik.DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (invalidatedistance)
            {
                if (distancetexture != null)
                    distancetexture.Dispose();
                try
                {
                    // Loads by path straight onto the container's render device, without the
                    // resource loader or file system that FileResourceBase uses.
                    distancetexture = TextureLoader.LoadTexture3D(container.RenderDevice, distancefile.Value);
                }
                catch
                {
                    distancetexture = null;
                }
                invalidatedistance = false;
            }
        }

        /// <summary>
        /// Null until the first successful load, and null again after a failed one.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get { return distancetexture; }
        }
    }
}
