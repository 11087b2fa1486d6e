using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using System;
using System.Collections.Generic;

namespace SeldaVik.Graphics.Direct3D11 {
  /// <summary>
  /// Allows to create shader collections.
  /// </summary>
  public class Direct3D11ShaderCollectionFactory : IDisposable {

    private readonly Direct3D11GraphicsDevice graphicsDevice;
    private readonly ShaderCollectionFactoryStorage storage;
  
    /// <summary>
    /// Holds at most one shared collection per type, keyed by the collection's type.
    /// </summary>
    private Dictionary<Type, object> sharedCollections = new Dictionary<Type, object>();

    public Direct3D11ShaderCollectionFactory(Direct3D11GraphicsDevice graphicsDevice, ShaderCollectionFactoryStorage storage) {
      this.graphicsDevice = graphicsDevice;
      this.storage = storage;
    }
    /// <summary>
    /// Creates a new shader collection
    /// </summary>
    /// <typeparam name="T">Type of the shader</typeparam>
    /// <param name="collectionContructor">Constructor</param>
    /// <param name="collectionStorage">Specifies how a shader collection should be stored. If this parameter is SchaderCollectionStorage.Default, the value will be attempted to retrieve from the ShaderCollectionAttribute</param>
    /// <returns></returns>
    public T CreateShaderCollection<T>(Func<T> collectionContructor, SchaderCollectionStorage collectionStorage = SchaderCollectionStorage.Default) {
      // An explicit storage argument takes priority over the ShaderCollectionAttribute; only None
      // falls back to the attribute, and only the first attribute found is used.
      if (collectionStorage == SchaderCollectionStorage.Default) {
        //Try to resolve the collection storage from the Attribute
        object[] customAttributes = typeof(T).GetCustomAttributes(typeof(ShaderCollectionAttribute), false);

        if (customAttributes.Length > 0) {
          collectionStorage = ((ShaderCollectionAttribute)customAttributes[0]).Storage;
        }
      }

      //Resolve global and collection storage

      bool shared = false;

      // The factory-wide storage decides the default, and a collection can only override it. With
      // Isolated a collection is shared only when it asks for PreferShared. With
      // Shared it is shared unless it asks for PreferIsolated.
      if (storage == ShaderCollectionFactoryStorage.ForceShared) {
        shared = true;
      }
      else if (storage == ShaderCollectionFactoryStorage.Isolated) {
        shared = collectionStorage == SchaderCollectionStorage.PreferShared;
      }
      else if (storage == ShaderCollectionFactoryStorage.Shared) {
        shared = collectionStorage != SchaderCollectionStorage.PreferIsolated;
      }

      //Create the shader
      if (!shared) {
        // An independent collection is built and filled on every call, and the caller owns it.
        T newCollection = collectionContructor();
        graphicsDevice.InjectShaders(newCollection);

        return newCollection;
      }

      //Shared collections            
      return GetCollectionOrCreateAndRegister(collectionContructor);
    }

    public T CreateShaderCollection<T>(SchaderCollectionStorage collectionStorage = SchaderCollectionStorage.Default)
      where T : new() {
      return CreateShaderCollection<T>(() => new T(), collectionStorage);
    }


    /// <summary>
    /// Release a shader collection. Call this method instead of Dispose
    /// </summary>
    /// <param name="shaderCollection">Shader collection to release</param>
    public void Release(IDisposable shaderCollection) {
      // A collection whose type is cached as shared is left alive, because other users hold the
      // same instance; the factory's Dispose releases it instead.
      if (!sharedCollections.ContainsKey(shaderCollection.GetType())) {
        shaderCollection.Dispose();
      }

    }

    public void Dispose() {
      foreach (var c in sharedCollections.Values) {
        if (c is IDisposable) {
          Utilities.DisposeIfNeeded(c);
        }

      }
    }

    /// <summary>
    /// The first request for a type builds and injects the collection, and later requests return
    /// that same instance; the constructor passed by later calls is never run.
    /// </summary>
    private T GetCollectionOrCreateAndRegister<T>(Func<T> collectionContructor) {
      if (!sharedCollections.ContainsKey(typeof(T))) {

        T newCollection = collectionContructor();

        graphicsDevice.InjectShaders(newCollection);

        sharedCollections.Add(typeof(T), newCollection);
      }

      return (T)sharedCollections[typeof(T)];
    }
  }
}
