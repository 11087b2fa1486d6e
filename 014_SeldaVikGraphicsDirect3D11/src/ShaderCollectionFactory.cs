using SeldaVik.Core.Graphics;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11
{
    /// <summary>
    /// This class is being used to create shader objects and control their lifespan.
    /// C++ shader objects must be managed explicitely, while .NET doesn't need to care.
    /// This will return a co-managed .NET object for it's C++ equivalenct.
    /// Two shader collection of the same type and storage creationflags will be identical.
    /// <remarks>
    /// The storage handling of the shader collection should reflect
    /// Post=SingleCollection
    /// |PostEffect=SingleCollection
    /// Voxel=AttachedAndOwned
    /// 
    /// Use ShaderCollectionAttributeAttribute to declare the storage
    /// 
    /// </remarks>
    /// </summary>
    public class ShaderCollectionFactory
    {
        /// <summary>
        /// The corresponding graphics device
        /// </summary>
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        /// <summary>
        /// Storage management flags
        /// </summary>
        private readonly ShaderCollectionFactoryStorage storage;

        /// <summary>
        /// Stored collections
        /// </summary>
        private Dictionary<Type, object> sharedCollections = new Dictionary<Type, object>();

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="graphicsDevice"></param>
        /// <param name="storage"></param>
        public ShaderCollectionFactory(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactoryStorage storage)
        {
            this.graphicsDevice = graphicsDevice;
            this.storage = storage;
        }

        /// <summary>
        /// Creates a shader collection.
        /// </summary>
        /// <typeparam name="T">Type which should be created</typeparam>
        /// <param name="collectionContructor">The default constructor to be used.</param>
        /// <param name="collectionStorage">How should this shader collection be stored. @see Shader collection attribute</param>
        /// <returns></returns>
        public T CreateShaderCollection<T>(Func<T> collectionContructor, SchaderCollectionStorage collectionStorage = SchaderCollectionStorage.Default)
        {
            // An explicit storage argument wins; only None falls back to the type's
            // ShaderCollectionAttribute, and without the attribute it stays Default.
            if (collectionStorage == SchaderCollectionStorage.Default)
            {
                var attr = typeof(T).GetCustomAttributes(typeof(ShaderCollectionAttribute), false);
                if (attr.Length > 0)
                {
                    collectionStorage = ((ShaderCollectionAttribute)attr[0]).Storage;
                }
            }

            // Decides whether one shared instance is returned. Any factory storage value not
            // listed below leaves this false, so every call builds a new collection.
            bool staticResources = false;
            if (storage == ShaderCollectionFactoryStorage.ForceShared)
            {
                staticResources = true;
            }
            else if (storage == ShaderCollectionFactoryStorage.Isolated)
            {
                // Isolated shares only collections marked PreferShared; Default and PreferIsolated
                // get their own copy.
                staticResources = collectionStorage == SchaderCollectionStorage.PreferShared;
            }
            else if (storage == ShaderCollectionFactoryStorage.Shared)
            {
                // Shared shares everything except PreferIsolated, so a collection with no
                // attribute is shared here.
                staticResources = collectionStorage != SchaderCollectionStorage.PreferIsolated;
            }

            if (!staticResources)
            {
                // A private copy is built and injected on each call, and the caller owns it and
                // should hand it back through Release.
                var createdCollection = collectionContructor();
                graphicsDevice.InjectShaders(createdCollection);
                return createdCollection;
            }
            else
            {
                // Shared collections are built and injected once, on the first request.
                return GetCollectionOrCreateAndRegister(collectionContructor);
            }
        }

        /// <summary>
        /// Disposes the shadercollection, if it was created using this factory and is no singleton
        /// </summary>
        /// <param name="shaderCollection">Collection to dispose</param>
        public void Release(IDisposable shaderCollection)
        {
            // The decision is made by runtime type, so a private copy whose type has also been
            // registered as shared is not disposed here either.
            if (!sharedCollections.ContainsKey(shaderCollection.GetType()))
            {
                shaderCollection.Dispose();
            }
        }

        /// <summary>
        /// Gets the collection of create registers a new one
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collectionContructor"></param>
        /// <returns></returns>
        private T GetCollectionOrCreateAndRegister<T>(Func<T> collectionContructor)
        {
            // Keyed by T, so a second call with a different delegate for the same T still returns
            // the first instance. The dictionary has no locking, so concurrent callers can race on
            // the check and the add.
            if (!sharedCollections.ContainsKey(typeof(T)))
            {
                var createdCollection = collectionContructor();
                graphicsDevice.InjectShaders(createdCollection);
                sharedCollections.Add(typeof(T), createdCollection);
            }
            return (T)sharedCollections[typeof(T)];
        }
    }
}
